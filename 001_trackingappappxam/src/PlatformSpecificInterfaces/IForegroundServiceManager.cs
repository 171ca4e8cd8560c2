namespace trackingapp_appxam.PlatformSpecificInterfaces
{
    /// <summary>
    /// Handles interface with platform-specific foreground service support.
    /// </summary>
    public interface IForegroundServiceManager
    {
        /// <summary>
        /// Start an android foreground service.
        /// </summary>
        void StartForegroundService();

        /// <summary>
        /// Stop android foreground service.
        /// </summary>
        void StopForegroundService();
    }
}
