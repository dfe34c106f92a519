/*
 * Declares an empty test class that holds no tests to run.
 */
namespace RalmeNex.Unit.Tests.Helpers
{
    public class SpeedDialHelperTests
    {
    }
}
