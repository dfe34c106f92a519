namespace RalmeNex.Enums
{
    /// <summary>
    /// Lifecycle of a browser VM, roughly in the order the states are reached; Error can follow any
    /// of them.
    /// </summary>
    public enum BrowserStatus
    {
        /// <summary>
        /// Waiting to be started
        /// </summary>
        Waiting,
        /// <summary>
        /// Downloading VM
        /// </summary>
        Downloading,
        /// <summary>
        /// Extracting VM
        /// </summary>
        Extracting,
        /// <summary>
        /// Starting VM
        /// </summary>
        Launching,
        /// <summary>
        /// VM is running
        /// </summary>
        Running,
        /// <summary>
        /// VM is being stopped
        /// </summary>
        Closing,
        /// <summary>
        /// VM was stopped
        /// </summary>
        Closed,
        /// <summary>
        /// VM in error state
        /// </summary>
        Error,
        /// <summary>
        /// A download is about to start
        /// </summary>
        PreparingDownload,
        /// <summary>
        /// Download finished
        /// </summary>
        Downloaded,
        /// <summary>
        /// Running, with an error to report
        /// </summary>
        RunningWithError,
        /// <summary>
        /// Taking a screenshot
        /// </summary>
        Generating_Screenshot,
        INITIALISING = Waiting,
        Unknown = Waiting,
        DOWNLOADING = Downloading,
        Downloading_Browser = Downloading,
        DOWNLOAD_WEBDRIVER = Downloading,
        StartingDownloading = PreparingDownload,
        DownloadComplete = Downloaded,
        EXTRACTING = Extracting,
        Extracting_Browser = Extracting,
        Unzipping = Extracting,
        LAUNCHING = Launching,
        LOADING = Launching,
        Starting = Launching,
        RUNNING = Running,
        Active = Running,
        Ready = Running,
        LOADED = Running,
        SCREENSHOT = Generating_Screenshot,
        CLOSING = Closing,
        CLOSED = Closed,
        QUIT = Closed,
        ERROR = Error
    }
}
