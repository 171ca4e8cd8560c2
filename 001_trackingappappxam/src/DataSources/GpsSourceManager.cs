using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using trackingapp_appxam.Models;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace trackingapp_appxam.DataSources
{
    /// <summary>
    /// Implements the Gps datasource manager.
    /// </summary>
    public class GpsSourceManager : IDataSourceManager
    {
        private readonly ILocationsProvider locationsProvider;

        /// <summary>
        /// Initializes a new instance of the GpsSourceManager class.
        /// </summary>
        public GpsSourceManager()
        {
            this.locationsProvider = DependencyService.Get<ILocationsProvider>();
        }

        /// <inheritdoc/>
        public string Type => "gps";

        /// <summary>
        /// Starts the data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>s
        /// <returns>An asynchronous task.</returns>
        public Task EnforceRunning(DataSource dataSource)
        {
            App.LogService.LogInfo($"Enforce gps source running");

            long interval = 30000;

            if (dataSource.Properties != null)
            {
                // Retrieve gps interval.
                try
                {
                    interval = JsonConvert.DeserializeObject<GpsSourceProperties>(dataSource.Properties).gps_interval * 1000;
                }
                catch
                {
                }
            }

            this.locationsProvider.StartRetrieveLocations(dataSource.Id, interval);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>s
        /// <returns>An asynchronous task.</returns>
        public Task EnforceIdle(DataSource dataSource)
        {
            App.LogService.LogInfo($"Enfore gps source idle");
            this.locationsProvider.StopRetrieveLocations(dataSource.Id);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Inserts a new gps value in the repository.
        /// </summary>
        /// <param name="sourceId">The source id.</param>
        /// <param name="gpsValues">The gps values.</param>
        /// <returns>An asynchronous task.</returns>
        public static async Task InsertGpsValueAsync(
            long sourceId,
            IEnumerable<GpsValue> gpsValues)
        {
            App.LogService.LogInfo("Collected gps point.");

            long trackerId = ExperimentManager.Instance.CurrentTracker.Id;

            List<DataValue> toPersist = new List<DataValue>();
            foreach (GpsValue gpsValue in gpsValues)
            {
                toPersist.Add(new DataValue()
                {
                    Value = JsonConvert.SerializeObject(gpsValue),
                    Ts = gpsValue.Dt,
                    DataCollectionSourceId = sourceId,
                    TrackerId = trackerId,
                });
            }

            await App.MainRepository.Persist(toPersist, ExperimentManager.Instance.CurrentTracker, ExperimentManager.Instance.CurrentExperiment);
        }

        private class GpsSourceProperties
        {
            public long gps_interval;
        }
    }
}
