namespace RalmeNex.Enums
{
    /// <summary>
    /// Stages of a screenshot run, in order from start to finish.
    /// </summary>
    public enum ScreenshotState {
        /// <summary>
        /// Initial state
        /// </summary>
        Waiting,
        /// <summary>
        /// Waving for browser launches
        /// </summary>
        Launching,
        /// <summary>
        /// Doing the comparisons
        /// </summary>
        Comparison,
        /// <summary>
        /// Everything is finished
        /// </summary>
        Done,
        WAITING = Waiting,
        RUNNING = Launching,
        COMPARING = Comparison,
        FINISHED = Done
    }
}
