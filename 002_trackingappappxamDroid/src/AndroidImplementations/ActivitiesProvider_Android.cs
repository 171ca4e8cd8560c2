/*
 * Starts and stops activity-recognition updates for each data source through a broadcast
 * PendingIntent aimed at ActivityUpdateReceiver. Start and stop rebuild the same PendingIntent
 * from the source id, so the stop call matches the start registration. The shared mutex keeps a
 * start and a stop for the same source from interleaving.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using trackingapp_appxam.PlatformSpecificInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(trackingapp_appxam.Droid.AndroidImplementations.ActivitiesProvider_Android))]

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    public class ActivitiesProvider_Android : IActivitiesProvider
    {
        private object mutex = new object();

        /// <summary>
        /// Any failure, including OverflowException when sourceId does not fit in an int, is logged
        /// and turned into false.
        /// </summary>
        public bool StartRetrieveActivities(long sourceId, long interval)
        {
            try
            {
                StartRequestingActivityUpdates(sourceId, interval);
                return true;
            }
            catch (Exception e)
            {
                App.LogService.LogError("Cannot request activities: " + e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Exceptions are not caught here, so they reach the caller.
        /// </summary>
        public void StopRetrieveActivities(long sourceId)
        {
            lock (mutex)
            {
                PendingIntent pendingIntent = GetPendingIntent(sourceId, 0);
                ActivityRecognitionClient activityClient = GetActivityRecognitionClient();
                activityClient.RemoveActivityUpdates(pendingIntent);
            }
        }

        private void StartRequestingActivityUpdates(long sourceId, long interval)
        {
            lock (mutex)
            {
                PendingIntent pendingIntent = GetPendingIntent(sourceId, interval);
                ActivityRecognitionClient activityClient = GetActivityRecognitionClient();
                activityClient.RequestActivityUpdates(interval, pendingIntent);
            }
        }

        /// <summary>
        /// Android matches PendingIntents by action, component and request code and ignores extras.
        /// The stop call passes 0 for the interval and still finds the start registration, and
        /// UpdateCurrent only rewrites that registration's extras.
        /// </summary>
        private PendingIntent GetPendingIntent(long sourceId, long interval)
        {
            Intent intent = new Intent(MainActivity.Current, typeof(ActivityUpdateReceiver));
            intent.SetAction("ActivitiesProvider_Android_" + sourceId);
            intent.PutExtra("sourceid", sourceId);
            intent.PutExtra("desiredinterval", interval);

            // The request code is the source id converted to int. Convert.ToInt32 throws for ids
            // above int.MaxValue.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(MainActivity.Current, Convert.ToInt32(sourceId), intent, PendingIntentFlags.UpdateCurrent);
            return pendingIntent;
        }

        private ActivityRecognitionClient GetActivityRecognitionClient()
        {
            MainActivity activity = MainActivity.Current;
            return ActivityRecognition.GetClient(activity);
        }
    }
}
