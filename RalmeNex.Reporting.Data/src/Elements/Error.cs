namespace RalmeNex.Reporting.Data.Elements {
    /// <summary>
    /// A problem classed as an error; it adds no members to Problem.
    /// </summary>
    public class Error : Problem {
    }
}
