/*
 * Contract for reading a named property from an object and a per-browser tag lookup.
 */
namespace RalmeNex.Reporting.Shared
{
    public interface IOverallHelper
    {
        object GetPropValue(object src, string propName);

        string GetCanIUseSupportedDynamic
            (string browserName, string browserVersion, string tag);
    }
}
