namespace trackingapp_appxam.PlatformSpecificInterfaces
{
    /// <summary>
    /// Handles interface with platform-specific device info.
    /// </summary>
    public interface IDeviceInfoProvider
    {
        /// <summary>
        /// Retrieve device info.
        /// </summary>
        /// <returns>The device info string.</returns>
        string GetDeviceInfo();
    }
}
