using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.OneSignal;
using Xamarin.Forms;
using trackingapp_appxam.Models;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Services;
using trackingapp_appxam.Tasks;

namespace trackingapp_appxam
{
    /// <summary>Singleton class handling the interaction with the app's experiment state.</summary>
    public class ExperimentManager
    {
        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
        public static ExperimentManager Instance { get; private set; }

        private ExperimentManager() { }

        static ExperimentManager()
        {
            Instance = new ExperimentManager();
        }

        /// <summary>Check if this app joined an experiment.</summary>
        public bool IsConfigured => CurrentExperiment != null && CurrentTracker != null;

        /// <summary>Forget about current experiment and tracker ID.</summary>
        public void LogoutExperiment()
        {
            // Delete experimentCode as OneSignal tag
            OneSignal.Current.DeleteTag("experimentCode");

            // Reset app UI to force login before accessing app features
            var resetter = DependencyService.Get<IAppResetter>();
            resetter.ResetApp();
        }

        /// <summary>
        /// Try to configure this app by joining an experiment and retrieving corresponding configuration from backend.
        /// </summary>
        /// <param name="code">Experiment code to join.</param>
        /// <returns>Tracker with ID produced by backend, or null iff joining is unsuccessful.</returns>
        public async Task<Tracker> TryConfigureExperiment(string code)
        {
            // create auto-generated ID for this tracker
            var trackerName = Guid.NewGuid().ToString();
            var tracker = new Tracker { Imei = "-", Name = trackerName };

            try
            {
                // join experiment via code and receive tracker with backend-generated ID
                tracker = await App.MainRepository.InsertTrackerForExperimentCode(tracker, code);
            }
            catch (Exception)
            {
                return null;
            }

            ExperimentDto expDto;
            try
            {
                // retrieve experiment with all configuration
                expDto = await App.MainRepository.GetExperiment(tracker.ExperimentId, tracker);
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", $"Could not retrieve experiment details: {e.Message}", "OK");
                return null;
            }

            // store received data in persistent storage
            App.MainRepository.SetCurrentExperiment(expDto.Experiment);
            App.MainRepository.SetCurrentSurveys(expDto.Surveys);
            App.MainRepository.SetCurrentDataSources(expDto.DataSources);
            App.MainRepository.SetExperimentJoinTime(Utils.CurrentUnixTime);
            App.MainRepository.SetCurrentTracker(tracker);

            // reschedule tasks as defined in experiment configuration
            await RescheduleTasksForCurrentExperiment();

            // set OneSignal tag to catch push notifications with code
            OneSignal.Current.SendTag("experimentCode", expDto.Experiment.Code);

            return tracker;
        }

        /// <summary>
        /// Re-fetch experiment configuration and re-schedule tasks when configuration has changed.
        /// </summary>
        public async Task UpdateExperimentConfiguration()
        {
            if (CurrentExperiment == null)
            {
                return;
            }

            try
            {
                // retrieve experiment with all configuration
                var expDto = await App.MainRepository.GetExperiment(CurrentExperiment.Id, CurrentTracker);

                // store received data in persistent storage
                App.MainRepository.SetCurrentExperiment(expDto.Experiment);
                App.MainRepository.SetCurrentSurveys(expDto.Surveys);
                App.MainRepository.SetCurrentDataSources(expDto.DataSources);

                // reschedule tasks as defined in new experiment configuration
                await RescheduleTasksForCurrentExperiment();
            }
            catch
            {
                App.LogService.LogError("Could not update experiment config", false);
            }
        }

        /// <summary>UNIX timestamp of when the experiment was joined in this app.</summary>
        public long JoinTime => App.MainRepository.GetExperimentJoinTime();

        /// <summary>Returns the experiment this app joined.</summary>
        public Experiment CurrentExperiment => App.MainRepository.GetCurrentExperiment();

        /// <summary>Returns the tracker created by the backend for this app.</summary>
        public Tracker CurrentTracker => App.MainRepository.GetCurrentTracker();

        /// <summary>Returns the surveys of the current experiment this app got.</summary>
        public IEnumerable<Survey> CurrentSurveys => App.MainRepository.GetCurrentSurveys();

        /// <summary>Returns the data sources of the current experiment this app got.</summary>
        public IEnumerable<DataSource> CurrentDataSources => App.MainRepository.GetCurrentDataSources();

        /// <summary>
        /// Delete all scheduled background tasks and reschedule them as defined in experiment configuration.
        /// </summary>
        public async Task RescheduleTasksForCurrentExperiment()
        {
            // remove all experiment- related background tasks
            await TaskManager.Instance.DeleteTasksByType(typeof(SurveyTask));

            // reschedule surveys
            foreach (var survey in CurrentSurveys)
            {
                await TaskManager.Instance.RescheduleTasksFromProviders();
            }
        }
    }
}
