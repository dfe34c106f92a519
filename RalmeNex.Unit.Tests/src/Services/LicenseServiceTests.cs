/*
 * Declares an empty test class that holds no tests to run.
 */
namespace RalmeNex.Unit.Tests.Services
{
    public class LicenseServiceTests
    {
    }
}
