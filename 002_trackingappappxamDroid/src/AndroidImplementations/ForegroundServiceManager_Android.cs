/*
 * Starts and stops ForegroundService by sending it an intent whose action names the command. The
 * ForegroundService.IsRunning flag makes repeated start or stop calls no-ops. The intent is sent
 * with the start method that suits the Android version.
 */
using Android.Content;
using Android.OS;
using trackingapp_appxam.PlatformSpecificInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(trackingapp_appxam.Droid.AndroidImplementations.ForegroundServiceManager_Android))]

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    public class ForegroundServiceManager_Android : IForegroundServiceManager
    {
        public void StartForegroundService()
        {
            if (!ForegroundService.IsRunning)
            {
                StartWithAction("foreground.action.START_SERVICE");
            }
        }

        public void StopForegroundService()
        {
            if (ForegroundService.IsRunning)
            {
                StartWithAction("foreground.action.STOP_SERVICE");
            }
        }

        private void StartWithAction(string action)
        {
            MainActivity activity = MainActivity.Current;
            var intent = new Intent(activity, typeof(ForegroundService));
            intent.SetAction(action);

            // From API 26, Android requires StartForegroundService to start a service while the
            // app may be in the background.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                activity.StartForegroundService(intent);
            else
                activity.StartService(intent);
        }
    }
}
