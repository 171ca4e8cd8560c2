/*
 * Joins an experiment from a typed-in code. The command built in the constructor runs
 * JoinExperiment, which passes ExperimentCode to
 * ExperimentManager.Instance.TryConfigureExperiment. A non-null tracker counts as success, and the
 * app then resets its navigation. A null tracker shows an error alert, and the page stays as it
 * is.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace trackingapp_appxam.Views
{
    /// <summary>
    /// Shown while no experiment is joined: joins the experiment of the code typed in.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExperimentLogonPage : ContentPage
    {
        public ICommand JoinExperimentCommand { get; private set; }

        public string ExperimentCode { get; set; }

        public ExperimentLogonPage()
        {
            JoinExperimentCommand = new Command(JoinExperiment);

            InitializeComponent();
        }

        private async void JoinExperiment()
        {
            var tracker = await ExperimentManager.Instance.TryConfigureExperiment(ExperimentCode);
            if (tracker != null)
            {
                ((App)Application.Current).ResetNavigation();
            }
            else
            {
                await DisplayAlert("Error", "Could not join the experiment with this code.", "OK");
            }
        }
    }
}
