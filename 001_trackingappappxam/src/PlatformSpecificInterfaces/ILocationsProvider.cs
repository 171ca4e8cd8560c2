using trackingapp_appxam.Models;

namespace trackingapp_appxam.PlatformSpecificInterfaces
{
    /// <summary>
    /// Handles interface with platform-specific gps.
    /// </summary>
    public interface ILocationsProvider
    {
        /// <summary>
        /// Request to create a new recurring task to request locations every interval.
        /// </summary>
        /// <param name="sourceId">The source id to use when receiving a location.</param>
        /// <param name="interval">Interval in ms in which to generate locations.</param>
        /// <returns>True if request succeeded, false otherwise.</returns>
        bool StartRetrieveLocations(long sourceId, long interval);

        /// <summary>
        /// Stop retrieval of locations.
        /// </summary>
        /// <param name="sourceId">The source id to stop.</param>
        void StopRetrieveLocations(long sourceId);
    }
}
