/*
 * Message reporting whether an update exists, its URL, and the new and current version strings.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class UpdateCheckResultsAvailable
    {
        public bool UpdateAvailable { get; set; }

        public string UpdateUrl { get; set; }

        public string NewVersion { get; set; }

        public string CurrentVersion { get; set; }
    }
}
