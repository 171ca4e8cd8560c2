using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using trackingapp_appxam.Models;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace trackingapp_appxam.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebugPage : ContentPage
    {
        /// <summary>
        /// The backend URL is set to this value to put the app offline, and both
        /// SwitchOfflineOnline and SwitchOfflineOnlineCaption compare against it to tell which mode
        /// is active.
        /// </summary>
        readonly string dummyUrl = "http://dummy/";
        
        /// <summary>
        /// Records whether SwitchForegroundService last started or stopped the service; it starts
        /// false and only that method flips it, so it is not read back from the platform.
        /// </summary>
        bool foregroundRunning = false;
        string logString;
        bool onlyErrors;
        string logFilter;

        public DebugPage()
        {
            // The commands are assigned before InitializeComponent, so they already exist when the
            // page's XAML is loaded.
            RefreshLogCommand = new Command(RefreshLogString);
            ClearLogCommand = new Command(ClearLog);
            SynchronizePushCommand = new Command(SynchronizePush);
            InsertDataValueCommand = new Command(InsertDataValue);
            SwitchOfflineOnlineCommand = new Command(SwitchOfflineOnline);
            SwitchForegroundServiceCommand = new Command(SwitchForegroundService);
            RescheduleTasksCommand = new Command(RescheduleTasks);

            InitializeComponent();

            // RefreshLogString is async void, so the constructor returns before LogString is
            // filled.
            RefreshLogString();
        }

        public ICommand RefreshLogCommand { private set; get; }
        public ICommand ClearLogCommand { private set; get; }
        public ICommand SynchronizePushCommand { private set; get; }
        public ICommand InsertDataValueCommand { private set; get; }
        public ICommand SwitchOfflineOnlineCommand { private set; get; }
        public ICommand SwitchForegroundServiceCommand { private set; get; }
        public ICommand RescheduleTasksCommand { private set; get; }

        public string LogString
        {
            set
            {
                logString = value;
                // Raising the notification by name lets bound views update; the string has to
                // match the property name.
                OnPropertyChanged("LogString");
            }
            get { return logString; }
        }

        public bool OnlyErrors 
        {
            get { return onlyErrors; }
            set 
            {
                onlyErrors = value;
                // Setting the flag reloads the log at once, so toggling it reapplies the level
                // filter.
                RefreshLogString();
            }
        }

        public string SwitchOfflineOnlineCaption 
        { 
            get 
            {
                // The caption names the action the switch would take: when the URL equals the
                // dummy value the app is offline, so it offers "Set online".
                return Settings.Get("backendUrl") == dummyUrl ? "Set online" : "Set offline";                
            }
        }

        public string LogFilter
        {
            get { return logFilter; }
            // Changing the filter neither raises a notification nor reloads the log; the new text
            // takes effect at the next RefreshLogString.
            set { logFilter = value; }
        }

        public async void RefreshLogString()
        {
            // Asks the log service for up to 50 lines that pass this predicate; with OnlyErrors
            // true and LogFilter "sync", an INFO line is rejected on level and an ERROR line
            // passes only if its message contains "sync", matched case-sensitively.
            var logLines = await App.LogService.GetLastNLogLines(50, l =>
            {
                var levelOk = OnlyErrors ? l.Level == "ERROR" : true;
                if (levelOk)
                {
                    if (String.IsNullOrWhiteSpace(LogFilter))
                    {
                        return true;
                    }
                    return l.Message.Contains(LogFilter);
                }
                return false;
            });
            // Each line becomes "timestamp level: message", and the lines are joined with
            // newlines.
            var lines = logLines.Select(l => $"{l.TimeStamp} {l.Level}: {l.Message}");
            LogString = string.Join("\n", lines);
        }

        public async void ClearLog()
        {
            // LogString is not refreshed here, so the old text stays on screen until the next
            // refresh.
            await App.LogService.ClearLog();
        }

        public async void RescheduleTasks()
        {
            await ExperimentManager.Instance.RescheduleTasksForCurrentExperiment();
        }

        public async void SynchronizePush()
        {
            string message = "";
            try
            {
                // The repository returns the count it persisted; any exception's message is shown
                // instead, so the alert appears either way.
                var persisted = await App.MainRepository.SynchronizePush();
                message = $"Persisted {persisted} items";
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            await this.DisplayAlert("Sync result", message, "OK");
        }

        public async void InsertDataValue()
        {
            var trackerId = ExperimentManager.Instance.CurrentTracker.Id;

            // Builds one fixed sample value stamped with the current Unix time and attributed to
            // the current tracker.
            var v1 = new DataValue
            {
                Value = "{\"tracker_id\": 1,\"altitude\": 12,\"angle\": 16,\"lat\": 42.234,\"lng\": 4.9765,\"speed\": 1.4,\"accuracy\": 50,\"dt\": 152344563}",
                Ts = Utils.CurrentUnixTime,
                DataCollectionSourceId = 3,
                TrackerId = trackerId
            };

            await App.MainRepository.Persist(new[] { v1 }, ExperimentManager.Instance.CurrentTracker, ExperimentManager.Instance.CurrentExperiment);
        }

        void SwitchOfflineOnline()
        {
            if (Settings.Get("backendUrl") == dummyUrl)
            {
                // Restores the default backend URL, which puts the app back online.
                Settings.SetDefault("backendUrl");
            }
            else
            {
                Settings.Set("backendUrl", dummyUrl);
            }
            // The caption is computed, so its change has to be announced for the button text to
            // update.
            OnPropertyChanged("SwitchOfflineOnlineCaption");
        }

        void SwitchForegroundService()
        {
            var fsm = DependencyService.Get<IForegroundServiceManager>();
            var lp = DependencyService.Get<ILocationsProvider>();

            // Starting runs the service before location retrieval; stopping reverses that order,
            // ending location retrieval for the same first argument before the service.
            if (!foregroundRunning)
            {
                fsm.StartForegroundService();
                lp.StartRetrieveLocations(3, 10000);
            }
            else
            {
                lp.StopRetrieveLocations(3);
                fsm.StopForegroundService();
            }   

            // The flag flips only after the chosen branch returns, so if a call throws, the flag
            // keeps its old value.
            foregroundRunning = !foregroundRunning;
        }

        async void InsertGpsValueAsync(long sourceId, IEnumerable<GpsValue> gpsValues)
        {
            App.LogService.LogInfo("Collected gps point.", false);

            var trackerId = ExperimentManager.Instance.CurrentTracker.Id;
            var dataValues = new List<DataValue>();

            // Each GPS value is serialized to JSON with Json.NET and stamped with the current time
            // rather than any time in the value, and all of them are persisted in one call.
            foreach (var gpsVal in gpsValues)
            {
                dataValues.Add(new DataValue
                {
                    Value = JsonConvert.SerializeObject(gpsVal),
                    Ts = Utils.CurrentUnixTime,
                    DataCollectionSourceId = sourceId,
                    TrackerId = trackerId
                });
            }
            await App.MainRepository.Persist(dataValues, ExperimentManager.Instance.CurrentTracker, ExperimentManager.Instance.CurrentExperiment);
        }
    }
}
