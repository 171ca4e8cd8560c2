namespace trackingapp_appxam.PlatformSpecificInterfaces
{
    /// <summary>
    /// Handles interface with platform-specific activity recognition.
    /// </summary>
    public interface IActivitiesProvider
    {
        /// <summary>
        /// Request to create a new recurring task to request activity recognition every interval.
        /// </summary>
        /// <param name="sourceId">The source id to use when receiving an activity.</param>
        /// <param name="interval">Interval in ms in which to generate activity recognition results.</param>
        /// <returns>True if request succeeded, false otherwise.</returns>
        bool StartRetrieveActivities(long sourceId, long interval);

        /// <summary>
        /// Stop retrieval of activities.
        /// </summary>
        /// <param name="sourceId">The source id to stop.</param>
        void StopRetrieveActivities(long sourceId);
    }
}
