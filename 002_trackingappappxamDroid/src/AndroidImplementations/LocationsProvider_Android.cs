/*
 * Starts and stops GPS updates for each data source through a broadcast PendingIntent aimed at
 * LocationUpdateReceiver. Updates start only if fine-location permission is held. Start and stop
 * rebuild the same PendingIntent from the source id and action, so stopping matches the start
 * registration. The mutex serialises start and stop.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Content.PM;
using trackingapp_appxam.Services;
using trackingapp_appxam.PlatformSpecificInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(trackingapp_appxam.Droid.AndroidImplementations.LocationsProvider_Android))]

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    public class LocationsProvider_Android : ILocationsProvider
    {
        object mutex = new object();

        public bool StartRetrieveLocations(long sourceId, long interval)
        {
            // Only fine location is checked. If it is missing, the method logs the problem and
            // returns false without registering anything.
            if (MainActivity.Current.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
            {
                // Exceptions from the registration are not caught, so they reach the caller rather
                // than becoming false.
                StartRequestingLocationUpdates(sourceId, interval);
                return true;
            }
            else
            {
                App.LogService.LogError("App does not have permission ACCESS_FINE_LOCATION", false);
                return false;
            }
        }

        public void StopRetrieveLocations(long sourceId)
        {
            lock (mutex) 
            {
                PendingIntent pi = GetPendingIntent(sourceId, 0);
                LocationManager lm = GetLocationManager();
                lm.RemoveUpdates(pi);

            }
        }

        private void StartRequestingLocationUpdates(long sourceId, long interval)
        {
            lock (mutex)
            {
                PendingIntent pi = GetPendingIntent(sourceId, interval);
                LocationManager lm = GetLocationManager();
                // Uses the GPS provider only. The interval is the minimum time between updates in
                // milliseconds, and the minimum distance of 0 lets any position change through.
                lm.RequestLocationUpdates(LocationManager.GpsProvider, interval, 0, pi);
            }
        }

        /// <summary>
        /// Extras are ignored when Android matches PendingIntents, so the interval of 0 passed on
        /// stop still matches. The distinct action keeps this from colliding with the activity
        /// PendingIntent that uses the same request code.
        /// </summary>
        private PendingIntent GetPendingIntent(long sourceId, long interval)
        {
            Intent intent = new Intent(MainActivity.Current, typeof(LocationUpdateReceiver));
            intent.SetAction("LocationsProvider_Android_" + sourceId);

            intent.PutExtra("sourceid", sourceId);
            intent.PutExtra("desiredinterval", interval);

            PendingIntent pi = PendingIntent.GetBroadcast(MainActivity.Current, System.Convert.ToInt32(sourceId), intent, PendingIntentFlags.UpdateCurrent);
            return pi;
        }

        private LocationManager GetLocationManager()
        {
            MainActivity activity = MainActivity.Current;
            return (LocationManager)activity.GetSystemService(Context.LocationService);
        }
    }
}
