/*
 * Receives activity-recognition broadcasts registered by ActivitiesProvider_Android and stores the
 * most likely activity for the source named in the intent. It picks the highest-confidence
 * detected activity and maps its type code to a text name. It then writes that activity, with its
 * confidence and detection time, through ActivitySourceManager. Every exception, including one
 * thrown after the await, ends in the catch and is reported to App Center instead of crashing the
 * receiver.
 */
using System;
using Android.Content;
using System.Linq;
using Android.Gms.Location;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using trackingapp_appxam.Models;
using trackingapp_appxam.DataSources;

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    [BroadcastReceiver]
    public class ActivityUpdateReceiver : BroadcastReceiver
    {
        public long DesiredInterval { get; set; }

        public override async void OnReceive(Context context, Intent intent)
        {
            try
            {
                App.LogService.LogInfo("Activity result received", false);
                var result = ActivityRecognitionResult.ExtractResult(intent);
                // The sort is ascending and stable, so Last gives the highest confidence and, on a
                // tie, the last tied entry in the original order. For example, STILL 10, WALKING
                // 70 and ON_FOOT 20 give WALKING. An empty list makes Last throw, and the catch
                // reports it.
                var mostProbableActivity = result.ProbableActivities.OrderBy(a => a.Confidence).Last();
                // A missing extra defaults to 0, which the check below rejects, because source ids
                // start at 1.
                long sourceId = intent.GetLongExtra("sourceid", 0);

                if (sourceId < 1)
                {
                    App.LogService.LogError($"No sourceId in ActivityUpdateReceiver.OnReceive", false);
                    return;
                }

                if (mostProbableActivity == null)
                {
                    App.LogService.LogError($"No activity in ActivityUpdateReceiver.OnReceive", false);
                    return;
                }

                var value = new ActivityValue();
                value.Activity = GetActivityTypeFromInt(mostProbableActivity.Type);
                value.Confidence = mostProbableActivity.Confidence;
                // The recognition result's time in milliseconds since the Unix epoch.
                value.Dt = result.Time;

                // The value is stored as a one-element batch.
                await ActivitySourceManager.InsertActivityValueAsync(sourceId, new[] { value });
            }
            catch (Exception e) {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("source", "ActivityUpdateReceiver.OnReceive");
                Crashes.TrackError(e, properties);
            }
        }

        private string GetActivityTypeFromInt(int value)
        {
            /*
             * 0 IN_VEHICLE
             * 1 ON_BICYCLE
             * 2 ON_FOOT
             * 8 RUNNING
             * 3 STILL
             * 5 TILTING
             * 7 WALKING
             * 4 UNKNOWN
             */
            switch (value)
            {
                case DetectedActivity.InVehicle:
                    return "IN_VEHICLE";
                case DetectedActivity.OnBicycle:
                    return "ON_BICYCLE";
                case DetectedActivity.OnFoot:
                    return "ON_FOOT";
                case DetectedActivity.Running:
                    return "RUNNING";
                case DetectedActivity.Still:
                    return "STILL";
                case DetectedActivity.Tilting:
                    return "TILTING";
                case DetectedActivity.Walking:
                    return "WALKING";
                case DetectedActivity.Unknown:
                    return "UNKNOWN";
                default:
                    // Any other type code throws. OnReceive's catch reports it, and no value is
                    // stored for that broadcast.
                    throw new InvalidProgramException(string.Format("ActivityType {0} unknown.", value));
            }
        }
    }
}
