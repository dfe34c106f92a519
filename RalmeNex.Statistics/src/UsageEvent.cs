/*
 * One tracked event, with an optional text or numeric payload.
 */
namespace RalmeNex.Statistics
{
    public class UsageEvent
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string CustomText { get; set; }
        public double CustomValue { get; set; }
    }
}
