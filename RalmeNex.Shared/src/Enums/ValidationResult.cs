/*
 * SUCCESS is 0, so an unset ValidationResult reads as success.
 */
namespace RalmeNex.Enums
{
    public enum ValidationResult {
        SUCCESS,
        INVALID,
        NOCONNECTION,
        OK = SUCCESS,
        Invalid_Code = INVALID,
        No_Connection = NOCONNECTION
    }
}
