using RalmeNex.Reporting.Data.DataClasses;
using RalmeNex.Reporting.Shared;
using System;

namespace RalmeNex.Reporting.Helper
{
    public class OverallHelper : IOverallHelper
    {
        private readonly ICanIUseHelper canIUseHelper;

        public OverallHelper(ICanIUseHelper canIUseHelper)
        {
            this.canIUseHelper = canIUseHelper;
        }

        /// <summary>
        /// Throws if src is null or has no public property named propName.
        /// </summary>
        public Object GetPropValue(Object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        /// <summary>
        /// Walks the support data by reflection: data, then the tag, then stats, then the
        /// lowercased browser name, then "Version" followed by the version. For example, version
        /// "11" reads the property Version11. Only the first letter code of the value is returned,
        /// so "a x #2" gives "a".
        /// </summary>
        public string GetCanIUseSupportedDynamic(string browserName, string browserVersion, string tag)
        {
            try
            {
                CanIUseData data = canIUseHelper.GetCanIUseData();
                Object feature = GetPropValue(data.data, tag);
                Stats stats = (Stats)GetPropValue(feature, "stats");
                Object brow = GetPropValue(stats, browserName.ToLower());
                return Convert.ToString(GetPropValue(brow, "Version" + browserVersion)).Split(' ')[0];
            }
            catch (Exception e)
            {
                log4net.LogManager.GetLogger(typeof(OverallHelper)).Debug("Could not get support value for " + browserName + " - " + browserVersion + " - " + tag, e);
                // Any failed lookup is logged at Debug and counts as supported, so unknown tags,
                // browsers or versions are never reported.
                return "y";
            }
        }
    }
}
