using System.Threading.Tasks;

namespace trackingapp_appxam.PlatformSpecificInterfaces
{
    /// <summary>
    /// Handles interface with platform-specific app reset of experiment.
    /// </summary>
    public interface IAppResetter
    {
        /// <summary>
        /// Resets the app by killing all services, cancelling recurring workers, clearing all preferences and database data, and then executing Xamarin.Forms.Forms.InitializeComponent() again.
        /// </summary>
        /// <returns>An asynchronous task.</returns>
        Task ResetApp();
    }
}
