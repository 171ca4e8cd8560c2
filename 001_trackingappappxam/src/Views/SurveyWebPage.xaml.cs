/*
 * Shows one survey in a WebView and saves its answer when the view navigates. The platform web
 * provider supplies survey.html and its base URL, and two placeholders are replaced with the
 * survey key and the survey's JSON configuration. On navigation the page calls getSurveyResult in
 * the page with the same key, saves the result for the current tracker and experiment, finalizes
 * the task instance so it leaves the active list, and closes the modal.
 */
using System;
using trackingapp_appxam.Models;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Services;
using trackingapp_appxam.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace trackingapp_appxam.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SurveyWebPage : ContentPage
    {
        private readonly Survey survey;
        private readonly TaskInstance taskInstance;
        /// <summary>
        /// The key built here goes into the HTML and into the result call, so both sides must use
        /// the same value.
        /// </summary>
        private string SurveyKey => survey.Code + "_" + surveyRequestTimeStamp.ToString();
        private long surveyRequestTimeStamp = 12345;

        public SurveyWebPage(Survey survey, TaskInstance taskInstance)
        {
            this.survey = survey;
            this.taskInstance = taskInstance;

            InitializeComponent();
            LoadWebContent();
        }

        private async void LoadWebContent()
        {
            var source = new HtmlWebViewSource();
            var webProvider = DependencyService.Get<IWebServiceProvider>();
            source.BaseUrl = webProvider.GetBaseUrl();
            var html = await webProvider.GetWebFileContent("survey.html");
            source.Html = SubstituteSurveyConfig(html);
            webView.Source = source;
        }

        private string SubstituteSurveyConfig(string content)
        {
            var json = survey.Json;
            content = content.Replace("{surveykey_tobereplaced}", SurveyKey);
            return content.Replace("{surveyconf_tobereplaced}", json);
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            GetAndPersistResult();
        }

        private async void GetAndPersistResult()
        {
            var getResultFunction = $"getSurveyResult('{SurveyKey}');";
            var res = await webView.EvaluateJavaScriptAsync(getResultFunction);

            // Ts is the instance's scheduled fire time, not the completion time, which goes in
            // CompletionTs.
            var surveyResult = new SurveyResult()
            {
                TrackerId = ExperimentManager.Instance.CurrentTracker.Id,
                ExperimentSurveyId = survey.Id,
                CompletionTs = Utils.CurrentUnixTime,
                Ts = taskInstance.CreatedTs,
                Result = res
            };
            
            await App.MainRepository.Persist(new[] { surveyResult }, ExperimentManager.Instance.CurrentTracker, ExperimentManager.Instance.CurrentExperiment);
            // The result is stored before finalizing, and the modal is popped only after both have
            // completed.
            await TaskManager.Instance.FinalizeTaskInstance(taskInstance);
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
