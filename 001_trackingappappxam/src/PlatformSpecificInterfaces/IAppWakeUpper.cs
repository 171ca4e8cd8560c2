namespace trackingapp_appxam.PlatformSpecificInterfaces
{
    /// <summary>
    /// Handles interface with platform-specific app wakeup wakers.
    /// </summary>
    public interface IAppWakeUpper
    {
        /// <summary>
        /// Schedule a wakeup of the app.
        /// </summary>
        /// <param name="timeMs">Wakeup time in milliseconds.</param>
        void ScheduleWakeup(long timeMs);

        /// <summary>
        /// Cancels a wakeup scheduled at a given time.
        /// </summary>
        /// <param name="timeMs">Wakeup time in milliseconds.</param>
        void CancelWakeup(long timeMs);

        /// <summary>
        /// Cancels all wakeups.
        /// </summary>
        void CancelAllWakeups();
    }
}
