/*
 * Receives GPS broadcasts registered by LocationsProvider_Android and stores each position for the
 * source named in the intent through GpsSourceManager. Intents without a source id or a location
 * are logged and dropped. Every exception is reported to App Center instead of crashing the
 * receiver.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Android.Content;
using trackingapp_appxam.DataSources;
using trackingapp_appxam.Models;
using Android.Locations;

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    [BroadcastReceiver]
    public class LocationUpdateReceiver : BroadcastReceiver
    {
        public long DesiredInterval { get; set; }

        public override async void OnReceive(Context context, Intent intent)
        {
            // Keeps the broadcast active, and so the process alive, until the insert is done.
            var pendingResult = GoAsync();
            try
            {
                App.LogService.LogInfo("Location result received", false);
                // LocationManager puts the new fix under the "location" extra. Broadcasts without
                // a fix, such as provider status changes, yield null and are dropped below.
                Location location = (Location)intent.GetParcelableExtra("location");
                long sourceId = intent.GetLongExtra("sourceid", 0);

                if (sourceId < 1)
                {
                    App.LogService.LogError($"No sourceId in LocationUpdateReceiver.OnReceive", false);
                    return;
                }

                if (location == null)
                {
                    App.LogService.LogError($"No location in LocationUpdateReceiver.OnReceive", false);
                    return;
                }

                var value = new GpsValue();
                value.Lat = location.Latitude;
                value.Lng = location.Longitude;
                // The time of the fix in UTC milliseconds since the Unix epoch.
                value.Dt = location.Time;

                await GpsSourceManager.InsertGpsValueAsync(sourceId, new[] { value });
            }
            catch (Exception e)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("source", "LocationUpdateReceiver.OnReceive");
                Crashes.TrackError(e, properties);
            }
            finally
            {
                pendingResult.Finish();
            }
        }
    }
}
