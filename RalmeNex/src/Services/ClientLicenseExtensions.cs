using LomaCons.InstallKey.ClientSide;
using RalmeNex.Shared.Enums;
using System;

namespace RalmeNex.Services
{
    /// <summary>
    /// Edition and update dates the program reads from the licence client. A client that is not
    /// licensed gives the not-licensed edition, no subscription and no update date.
    /// </summary>
    public static class ClientLicenseExtensions
    {
        public static ProgramVersion GetVersion(this ClientLicense license)
        {
            return license.IsLicensed ? ProgramVersion.Standard : ProgramVersion.NotLicenced;
        }

        public static bool IsSubscription(this ClientLicense license)
        {
            return false;
        }

        public static DateTime GetUpdateTill(this ClientLicense license)
        {
            return license.IsLicensed ? DateTime.MaxValue : DateTime.MinValue;
        }
    }
}
