/*
 * Lists the current experiment's data sources with a collecting switch for each, and passes switch
 * changes to DataSourcesManager. Each time the page appears, it rebuilds the rows from the
 * manager's end times and, for a debug experiment, shows a button. That button plots the last day
 * of GPS readings on a map page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using trackingapp_appxam.DataSources;
using trackingapp_appxam.Models;
using trackingapp_appxam.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace trackingapp_appxam.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataSourcesPage
    {
        public ObservableCollection<DataSourceInfo> DataSourcesCollection { get; } =
            new ObservableCollection<DataSourceInfo>(); // one to show in the list of data sources

        public ICommand ShowGpsDataCommand { get; private set; }

        public DataSourcesPage()
        {
            // Set before InitializeComponent so the command already exists when the XAML loads;
            // the property raises no change notice later.
            ShowGpsDataCommand = new Command(ShowGpsData);
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            SetViewGpsButtonVisibility();
            UpdateDataSourceList();
            base.OnAppearing();
        }

        /// <summary>
        /// Ignores the sender and checks every row: a row whose IsCollecting disagrees with its
        /// stored EndTime is the one the user flipped.
        /// </summary>
        public void SwitchToggled(object sender, ToggledEventArgs e)
        {
            var shouldUpdate = false;

            foreach (var item in DataSourcesCollection)
            {
                // Switched off while an end time is set (EndTime > 0): tracking for this source is
                // disallowed.
                if (!item.IsCollecting && item.EndTime > 0)
                {
                    DataSourcesManager.Instance.DisallowDataSourcesTracking(new[] { item.DataSource.Id });
                    shouldUpdate = true;
                }
                else if (item.IsCollecting && item.EndTime == 0)
                {
                    DataSourcesManager.Instance.AllowDataSourcesTrackingTillNextEnd(new[] { item.DataSource.Id });
                    shouldUpdate = true;
                }
            }

            if (shouldUpdate)
            {
                // Rebuilding reloads end times from the manager, so the rows show what it actually
                // recorded.
                UpdateDataSourceList();
            }
        }

        /// <summary>
        /// A row is collecting exactly when the manager reports an end time above zero; an end time
        /// of 0 shows the switch off.
        /// </summary>
        private void UpdateDataSourceList()
        {
            DataSourcesCollection.Clear();

            foreach (var dataSource in ExperimentManager.Instance.CurrentDataSources)
            {
                var endTime = DataSourcesManager.Instance.GetDataSourceEndTime(dataSource.Id);
                var info = new DataSourceInfo
                {
                    DataSource = dataSource,
                    EndTime = endTime,
                    IsCollecting = endTime > 0
                };
                DataSourcesCollection.Add(info);
            }
        }

        private async void ShowGpsData()
        {
            // Keyed by Id so each reading can find its source; ToDictionary throws on duplicate
            // Ids.
            var dataSources = App.MainRepository.GetCurrentDataSources().ToDictionary(ds => ds.Id);
            var dataValues = await App.MainRepository.Retrieve<DataValue>();
            var points = new List<Position>();

            foreach (var dataValue in dataValues)
            {
                // Drops readings older than one day, which is 86,400,000 ms, since Ts is compared
                // against the current Unix time in milliseconds.
                if ((Utils.CurrentUnixTime - dataValue.Ts) > TimeSpan.FromDays(1).TotalMilliseconds) continue;

                if (!dataSources.ContainsKey(dataValue.DataCollectionSourceId)) continue;

                var dataSource = dataSources[dataValue.DataCollectionSourceId];

                if (dataSource.Type != "gps") continue;

                // The reading's Value is a JSON object holding Lat and Lng.
                var gpsValue = JsonConvert.DeserializeObject<GpsValue>(dataValue.Value);

                points.Add(new Position(gpsValue.Lat, gpsValue.Lng));
            }

            var trajectoryPage = new MapTrajectoryPage(points);
            
            await Application.Current.MainPage.Navigation.PushModalAsync(trajectoryPage);
        }

        private void SetViewGpsButtonVisibility()
        {
            if (ExperimentManager.Instance.CurrentExperiment != null)
            {
                viewGpsButton.IsVisible = ExperimentManager.Instance.CurrentExperiment.IsDebug;
            }

            base.OnAppearing();
        }
    }

    public class DataSourceInfo
    {
        public DataSource DataSource { get; set; }

        public long EndTime { get; set; }
        /// <summary>
        /// Example: EndTime 0 yields an empty string, so nothing is appended to the name.
        /// </summary>
        public string EndTimeFormatted => EndTime > 0 ? " (till " + Utils.FormatDateTime(EndTime) + ")" : "";

        public bool IsCollecting { get; set; }
    }
}
