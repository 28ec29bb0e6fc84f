namespace Talrenix.Communications
{
    /// <summary>
    /// State of the activity logging.
    /// </summary>
    public enum LogState
    {
        /// <summary>
        /// Start logging since this is the 1st channel enabled for logging.
        /// </summary>
        Start,
        /// <summary>
        /// Stop logging since this is the last channel enabled for logging that is being turned off.
        /// </summary>
        Stop,
        /// <summary>
        /// Logging paused because 1 or more channels remain enabled for logging, but the device for this channel is not connected.
        /// </summary>
        Pause,
        /// <summary>
        /// Logging resumed after being paused.
        /// </summary>
        Resume
    }
}
