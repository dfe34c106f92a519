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
        Error
    }
}
