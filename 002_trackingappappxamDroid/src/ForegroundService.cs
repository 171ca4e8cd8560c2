/*
 * Keeps the app alive as a started foreground service with an ongoing notification under id 10000,
 * driven by START and STOP intent actions. Tapping the notification reopens MainActivity, and a
 * static flag records whether the service is running.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;

namespace trackingapp_appxam.Droid
{
    [Service]
    public class ForegroundService : Service
    {
        /// <summary>
        /// Set true on start and false on stop or destroy, so other code can check the state
        /// without binding.
        /// </summary>
        public static bool IsRunning;

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action == "foreground.action.START_SERVICE")
            {
                App.LogService.LogInfo("Start foreground service", false);
                RegisterForegroundService();
                IsRunning = true;
            }
            else if (intent?.Action == "foreground.action.STOP_SERVICE")
            {
                App.LogService.LogInfo("Stop foreground service", false);
                // The notification is posted once more here, then StopForeground(true) removes it
                // before the service stops itself.
                RegisterForegroundService();
                StopForeground(true);
                StopSelf();
                IsRunning = false;
            }

            // Sticky asks the system to recreate the service after it is killed.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Null means clients cannot bind, so the service can only be started.
            return null;
        }

        public override void OnDestroy()
        {
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            // This is the same id passed to StartForeground, so the ongoing notification is
            // removed.
            notificationManager.Cancel(10000);

            IsRunning = false;

            base.OnDestroy();
        }

        private void RegisterForegroundService()
        {
            var notification = new NotificationCompat.Builder(this, MainActivity.ANDROID_CHANNEL_ID)
                .SetContentTitle("Tracking app")
                .SetContentText("Collecting data")
                .SetSmallIcon(Resource.Mipmap.icon)
                .SetContentIntent(BuildIntentToShowMainActivity())
                .SetOngoing(true)
                .Build();

            StartForeground(10000, notification);
        }

        PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetAction("foreground.action.MAIN_ACTIVITY");
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);
            notificationIntent.PutExtra("has_service_been_started", true);

            // UpdateCurrent replaces the extras of an existing matching pending intent with these
            // ones.
            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);
            return pendingIntent;
        }
    }
}
