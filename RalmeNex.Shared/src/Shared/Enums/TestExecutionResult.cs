/*
 * Success is 0, so an unset result reads as Success, not Not_Run.
 */
namespace RalmeNex.Shared.Enums
{
    public enum TestExecutionResult
    {
        Success,
        Failed,
        Not_Run,
    }
}
