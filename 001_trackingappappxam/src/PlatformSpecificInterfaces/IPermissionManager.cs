namespace trackingapp_appxam.PlatformSpecificInterfaces
{
    /// <summary>
    /// Handles interface with platform-specific permission pop-up definitions.
    /// </summary>
    public interface IPermissionManager
    {
        /// <summary>
        /// Enforces required permissions to be granted. Throw result if not all permissions are granted.
        /// </summary>
        void EnforcePermissions();
    }
}
