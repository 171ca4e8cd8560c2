#nullable enable

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using trackingapp_appxam.Models;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Services;
using Xamarin.Forms;

namespace trackingapp_appxam.DataSources
{
    /// <summary>
    /// Implements the Activity datasource manager.
    /// </summary>
    public class ActivitySourceManager : IDataSourceManager
    {
        private readonly IActivitiesProvider activitiesProvider;

        /// <summary>
        /// Initializes a new instance of the ActivitySourceManager class.
        /// </summary>
        public ActivitySourceManager()
        {
            this.activitiesProvider = DependencyService.Get<IActivitiesProvider>();
        }

        /// <inheritdoc/>
        public string Type => "activity";

        /// <summary>
        /// Starts the data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <returns>An asynchronous task.</returns>
        public Task EnforceRunning(DataSource dataSource)
        {
            App.LogService.LogInfo($"Enfore activity source running");

            long interval = 30000;

            if (dataSource.Properties != null)
            {
                // Retrieve activity interval.
                try
                {
                    interval = JsonConvert.DeserializeObject<ActivitySourceProperties>(dataSource.Properties).activity_interval * 1000;
                }
                catch
                {
                }
            }

            this.activitiesProvider.StartRetrieveActivities(dataSource.Id, interval);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <returns>An asynchronous task.</returns>
        public Task EnforceIdle(DataSource dataSource)
        {
            App.LogService.LogInfo($"Enforce activity source idle");
            this.activitiesProvider.StopRetrieveActivities(dataSource.Id);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Inserts a new activity value in the repository.
        /// </summary>
        /// <param name="sourceId">The source id.</param>
        /// <param name="activityValues">The activity values.</param>
        /// <returns>An asynchronous task.</returns>
        public static async Task InsertActivityValueAsync(
            long sourceId,
            IEnumerable<ActivityValue> activityValues)
        {
            App.LogService.LogInfo("Collected activity.");

            long trackerId = ExperimentManager.Instance.CurrentTracker.Id;

            List<DataValue> toPersist = new List<DataValue>();
            foreach (ActivityValue activityValue in activityValues)
            {
                toPersist.Add(new DataValue()
                {
                    Value = JsonConvert.SerializeObject(activityValue),
                    Ts = activityValue.Dt,
                    DataCollectionSourceId = sourceId,
                    TrackerId = trackerId,
                });
            }

            await App.MainRepository.Persist(toPersist, ExperimentManager.Instance.CurrentTracker, ExperimentManager.Instance.CurrentExperiment);
        }

        private class ActivitySourceProperties
        {
            public long activity_interval;
        }
    }
}
