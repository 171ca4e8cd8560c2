/*
 * Reacts to a tapped push notification by reading its additional data and acting on it. The single
 * entry method first refreshes the experiment configuration when the payload marks it outdated,
 * then dispatches on the notificationAction value. A start-tracking action grants tracking to the
 * listed data sources and opens the data sources page. A survey action opens the matching active
 * survey task or tells the user it expired. Every failure in the chain is caught and logged at the
 * entry method.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.OneSignal.Abstractions;
using trackingapp_appxam.DataSources;
using trackingapp_appxam.Models;
using trackingapp_appxam.Tasks;
using trackingapp_appxam.Views;
using Xamarin.Forms;

namespace trackingapp_appxam.Notifications
{
    /// <summary>
    /// Handles a notification when it's clicked on or arrives in the app.
    /// </summary>
    internal class NotificationHandler
    {
        /// <summary>
        /// Gets the singleton instance for the NotificationHandler.
        /// </summary>
        public static NotificationHandler Instance { get; private set; }

        /// <summary>
        /// Runs once before Instance is first read, so every caller shares one handler.
        /// </summary>
        static NotificationHandler()
        {
            // Static constructor : force singleton pattern
            Instance = new NotificationHandler();
        }

        private NotificationHandler()
        {
            // Private constructor : force singleton pattern
        }

        /// <summary>
        /// Handle a notification by its OSNotificationOpenedResult.
        /// </summary>
        /// <param name="result">Arguments of a notification.</param>
        public async void HandleNotificationAsync(OSNotificationOpenedResult result)
        {
            // This async void method is awaited by no one, so an error is logged here rather than
            // left to crash the app.
            try
            {
                // The try also covers faults in this step, such as a missing notification or
                // payload, which end in the logged error.
                OSNotificationPayload resultPayload = result.notification.payload;
                Dictionary<string, object> data = resultPayload.additionalData;

                // Notifications without additional data carry no action and are ignored.
                if (data == null)
                {
                    return;
                }

                // Check if experiment is outdated
                if (data.ContainsKey("experimentOutdated"))
                {
                    bool experimentOutdated = Convert.ToBoolean(data["experimentOutdated"]);

                    // Update experiment configuration
                    if (experimentOutdated)
                    {
                        // Runs before the action is handled, so the handlers below see the
                        // refreshed configuration.
                        await ExperimentManager.Instance.UpdateExperimentConfiguration();
                    }
                }

                if (!data.TryGetValue("notificationAction", out object action))
                {
                    // Thrown only to reach the catch below and log the problem.
                    throw new Exception("Notification does not contain data field named 'notificationAction'");
                }

                var actionStr = action.ToString();

                if (actionStr == "START_TRACKING")
                {
                    await HandleStartTrackingNotification(result, data);
                }
                else if (actionStr == "NOTIFY_SURVEY")
                {
                    await HandleNotifySurveyNotification(result, data);
                }
                else if (actionStr == "NOTIFY_MESSAGE")
                {
                    await HandleNotifyMessageNotification(result, data);
                }
                else
                {
                    // An unrecognized action value also throws and is logged the same way.
                    throw new Exception("Notification does not contain data field named 'notificationAction'");
                }
            }
            catch (Exception ex)
            {
                App.LogService?.LogError($"NotificationHandler error: {ex.Message}", true);
            }
        }

        private async Task HandleStartTrackingNotification(OSNotificationOpenedResult result, Dictionary<string, object> data)
        {
            if (!ExperimentManager.Instance.IsConfigured)
            {
                return;
            }

            // The DECLINE button only dismisses, granting no tracking.
            if (result.action.actionID == "DECLINE")
            {
                // User declined, nothing to do.
                return;
            }

            if (data.ContainsKey("sourceIds"))
            {
                // Comma-separated ids, for example "3,7" gives 3 and 7; a non-numeric part makes
                // long.Parse throw, which the entry method logs.
                IEnumerable<long> sourceIds = data["sourceIds"].ToString().Split(',').Select(long.Parse);
                // Sets end times and refreshes app data before the page changes.
                DataSourcesManager.Instance.AllowDataSourcesTrackingTillNextEnd(sourceIds);

                // Navigate to the datasources page on the UI
                ((MainPage)Application.Current.MainPage).NavigateToPage<DataSourcesPage>();
            }
        }

        private async Task HandleNotifySurveyNotification(OSNotificationOpenedResult result, Dictionary<string, object> data)
        {
            if (!ExperimentManager.Instance.IsConfigured)
            {
                return;
            }

            // A missing "survey" or "dt" key makes the dictionary indexer throw, which is logged
            // by the entry method.
            long surveyId = Convert.ToInt64(data["survey"]);
            long createdTs = Convert.ToInt64(data["dt"]);

            foreach (TaskInstance t in await TaskManager.Instance.GetActiveTasks())
            {
                // A task matches only on the notification's creation timestamp, the survey task
                // type, and a key equal to the survey id as a string.
                if (t.CreatedTs == createdTs && t.TaskType == typeof(SurveyTask) && t.Task.Key == surveyId.ToString())
                {
                    await TaskManager.Instance.Execute(t);
                    // Only the first matching task runs, and the expiry alert is skipped.
                    return;
                }
            }

            // Reached when no active task matches, meaning the survey is no longer open.
            await Application.Current.MainPage.DisplayAlert("Question list expired", "The question list has expired and can no longer be filled in", "OK");
        }

        private Task HandleNotifyMessageNotification(OSNotificationOpenedResult result, Dictionary<string, object> data)
        {
            // Returns a completed task without using the payload.
            return Task.CompletedTask;
        }
    }
}
