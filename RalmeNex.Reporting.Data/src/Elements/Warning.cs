namespace RalmeNex.Reporting.Data.Elements {
    /// <summary>
    /// A problem classed as a warning; it adds no members to Problem.
    /// </summary>
    public class Warning : Problem {
    }
}
