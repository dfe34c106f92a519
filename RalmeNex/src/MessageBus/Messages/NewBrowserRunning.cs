/*
 * Message naming a browser, a local flag, and nullable start and finish times for the download,
 * launch and extract stages.
 */
using System;

namespace RalmeNex.MessageBus.Messages
{
    public class NewBrowserRunning
    {
        public string Browser { get; set; }

        public bool IsLocal { get; set; }
        

        /// <summary>
        /// Stages left unset stay null.
        /// </summary>
        public DateTime? DownloadStarted { get; set; }

        public DateTime? DownloadFinished { get; set; }

        public DateTime? LaunchStarted { get; set; }

        public DateTime? LaunchFinished { get; set; }


        public DateTime? ExtractStarted { get; set; }
        public DateTime? ExtractFinished { get; set; }
    }
}
