/*
 * Four action kinds valued 0 to 3; UserAction and BROWSER are aliases of the first two.
 */
namespace RalmeNex.Shared.Models
{
    public enum TestActionClass {
        eventAction,
        action,
        warning,
        apiResponse,
        UserAction = eventAction,
        BROWSER = action
    }
}
