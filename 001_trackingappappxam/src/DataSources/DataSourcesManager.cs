#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quartz;
using trackingapp_appxam.Models;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Services;
using Xamarin.Forms;

namespace trackingapp_appxam.DataSources
{
    /// <summary>
    /// Handles retrieval of data for various data collection sources.
    /// </summary>
    public class DataSourcesManager
    {
        /// <summary>
        /// Gets the singleton instance of the DataSourcesManager class.
        /// </summary>
        public static DataSourcesManager Instance { get; } = new DataSourcesManager();

        private readonly IAppWakeUpper appWakeUpper;
        private readonly IForegroundServiceManager foregroundServiceManager;

        private readonly List<IDataSourceManager> dataSourceManagers = new List<IDataSourceManager>()
        {
            new GpsSourceManager(),
            new AccelerometerSourceManager(),
            new ActivitySourceManager(),
        };

        private DataSourcesManager()
        {
            this.appWakeUpper = DependencyService.Get<IAppWakeUpper>();
            this.foregroundServiceManager = DependencyService.Get<IForegroundServiceManager>();
        }

        /// <summary>
        /// Returns the end time of the currently allowed tracking, 0 if not allowed.
        /// </summary>
        /// <param name="id">The id of the data source.</param>
        /// <returns>The unix timestamp (in milliseconds) of the end, or 0 if not allowed.</returns>
        public long GetDataSourceEndTime(long id)
        {
            return App.MainRepository.GetDataSourceTrackingEndTime(id);
        }

        /// <summary>
        /// Allow for datasources to start tracking, and stop at the appropriate end period.
        /// </summary>
        /// <param name="dataSourceEndTimes">The data source end times (in milliseconds).</param>
        public void AllowDataSourcesTracking(IDictionary<long, long> dataSourceEndTimes)
        {
            foreach (long dataSourceId in dataSourceEndTimes.Keys)
            {
                App.MainRepository.SetDataSourceTrackingEndTime(dataSourceId, dataSourceEndTimes[dataSourceId]);
            }

            ((App)Application.Current).RefreshData();
        }

        /// <summary>
        /// Allows datasources tracking till the next CRON end time of a recurring period of an individual datasource.
        /// </summary>
        /// <param name="dataSourceIds">The data source ids.</param>
        public void AllowDataSourcesTrackingTillNextEnd(IEnumerable<long> dataSourceIds)
        {
            IEnumerable<DataSource>? ds = ExperimentManager.Instance.CurrentDataSources;
            if (ds == null)
            {
                return;
            }

            Dictionary<long, DataSource> dataSources = ds.ToDictionary((s) => { return s.Id; });
            DateTimeOffset now = DateTimeOffset.Now;
            Dictionary<long, long> dataSourceEndTimes = new Dictionary<long, long>();

            foreach (long id in dataSourceIds)
            {
                // Compute for each datasource separately
                if (dataSources.TryGetValue(id, out DataSource source))
                {
                    CronExpression? expr = Utils.ParseCron(source.StartCron, ExperimentManager.Instance.CurrentExperiment.Timezone);
                    if (expr == null)
                    {
                        // Error logging message displayed in ParseCron
                        continue;
                    }

                    DateTimeOffset? nextEnd = null;
                    if (source.Duration <= 0)
                    {
                        // No end, simply allow continuous tracking.
                        // Do this for one week.
                        nextEnd = now.AddDays(7);
                    }
                    else
                    {
                        // For example with a daily tracking of 10 hours at 9am, and now is 9pm, we want the next tracking at 9am the next day.
                        // (and not directly, since the current tracking was already ongoing at 9pm, and it had not ended then.
                        long durationMs = source.Duration * 1000;

                        // Note : http://www.quartz-scheduler.org/documentation/quartz-2.3.0/tutorials/crontrigger.html says that CRON expressions are calendar based time and not interval based time.
                        // By adding -durationMs to the current time, we have just in case that the previous tracking ends AT this precise millisecond.
                        DateTimeOffset? nextTracking = expr.GetNextValidTimeAfter(now.AddMilliseconds(-durationMs));

                        // From the next tracking moment, add duration to get the last time that a next tracking is allowed.
                        if (nextTracking != null)
                        {
                            nextEnd = nextTracking.Value.AddMilliseconds(durationMs);
                        }
                    }

                    if (nextEnd != null)
                    {
                        dataSourceEndTimes.Add(id, Utils.DateTimeOffsetToUnixTime(nextEnd.Value));
                    }
                }
            }

            if (dataSourceEndTimes.Count > 0)
            {
                this.AllowDataSourcesTracking(dataSourceEndTimes);
            }
        }

        /// <summary>
        /// Disallow datasources to track datasources.
        /// </summary>
        /// <param name="dataSourceIds">The data source ids.</param>
        public void DisallowDataSourcesTracking(IEnumerable<long> dataSourceIds)
        {
            foreach (long dataSourceId in dataSourceIds)
            {
                App.MainRepository.SetDataSourceTrackingEndTime(dataSourceId, 0);
            }

            ((App)Application.Current).RefreshData();
        }

        /// <summary>
        /// Update the data sources to match the allowed status.
        /// </summary>
        public async Task Update()
        {
            try
            {
                IEnumerable<DataSource>? ds = ExperimentManager.Instance.CurrentDataSources;
                if (ds == null)
                {
                    return;
                }

                long currentTs = Utils.CurrentUnixTime;

                HashSet<DataSource> runningDataSources = new HashSet<DataSource>();
                foreach (DataSource source in ds)
                {
                    long t = App.MainRepository.GetDataSourceTrackingEndTime(source.Id);
                    if (currentTs > t)
                    {
                        // Expired.
                        App.MainRepository.SetDataSourceTrackingEndTime(source.Id, 0);
                    }
                    else
                    {
                        runningDataSources.Add(source);

                        // Offset it a little to make sure tracking still runs after wakeup.
                        this.appWakeUpper?.ScheduleWakeup(t + 10000);
                    }
                }

                if (runningDataSources.Count == 0)
                {
                    // If there are no datasources running, cancel all wakeups and stop the foreground service.
                    this.appWakeUpper?.CancelAllWakeups();
                    this.foregroundServiceManager?.StopForegroundService();
                }
                else
                {
                    this.foregroundServiceManager?.StartForegroundService();
                }

                foreach (DataSource source in ds)
                {
                    if (runningDataSources.Contains(source))
                    {
                        await GetManager(source).EnforceRunning(source);
                    }
                    else
                    {
                        await GetManager(source).EnforceIdle(source);
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogService?.LogError($"DataSourcesManager.Update error: {ex.Message} - {ex.StackTrace}", true);
            }
        }

        private IDataSourceManager GetManager(DataSource source)
        {
            IDataSourceManager? manager = dataSourceManagers.FirstOrDefault((m) => { return m.Type == source.Type; });
            if (manager == null)
            {
                throw new Exception($"Datasource of type {source.Type} not supported.");
            }

            return manager;
        }
    }
}
