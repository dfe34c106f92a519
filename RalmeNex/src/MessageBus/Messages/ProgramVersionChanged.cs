/*
 * Message describing licence and version state: old and new ProgramVersion, version number, trial
 * days left, subscription and update flags, and the licence key.
 */
using RalmeNex.Shared.Enums;

namespace RalmeNex.MessageBus.Messages
{
    public class ProgramVersionChanged
    {
        public ProgramVersionChanged()
        {
        }

        /// <summary>
        /// Sets only OldVersion; every other property keeps its default until assigned.
        /// </summary>
        public ProgramVersionChanged(ProgramVersion oldVersion)
        {
            OldVersion = oldVersion;
        }
         
        public ProgramVersion OldVersion { get; set; }

        public ProgramVersion ProgramVersion { get; set; }

        public string VersionNumber { get; set; }

        public int TrialDaysLeft { get; set; }

        public bool IsSubscription { get; set; }

        public bool CanGetUpdates { get; set; }

        public bool CanDownloadUpdates { get; set; }

        public string LicenceKey { get; set; }
    }
}
