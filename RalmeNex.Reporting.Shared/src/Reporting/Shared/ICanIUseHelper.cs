/*
 * Contract that supplies a CanIUseData object to its callers.
 */
using RalmeNex.Reporting.Data.DataClasses;

namespace RalmeNex.Reporting.Shared
{
    public interface ICanIUseHelper
    {
        CanIUseData GetCanIUseData();
    }
}
