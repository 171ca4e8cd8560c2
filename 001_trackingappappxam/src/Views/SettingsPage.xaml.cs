/*
 * Settings screen that shows the current experiment, tracker and platform info and offers two
 * commands: log out of the experiment and refresh its configuration from the experiment manager.
 */
using System.Windows.Input;
using trackingapp_appxam.PlatformSpecificInterfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace trackingapp_appxam.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SettingsPage : ContentPage
    {
        public ICommand LogoutAndDeleteDataCommand { get; private set; }
        public ICommand RefreshExperimentConfigCommand { get; private set; }
        public object Toast { get; private set; }

        public SettingsPage()
        {
            // The commands are assigned before InitializeComponent, so they already exist when the
            // XAML-defined elements are built.
            LogoutAndDeleteDataCommand = new Command(LogoutAndDeleteData);
            RefreshExperimentConfigCommand = new Command(RefreshExperimentConfig);

            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            var experiment = ExperimentManager.Instance.CurrentExperiment;
            var tracker = ExperimentManager.Instance.CurrentTracker;
            // Missing experiment or tracker shows "-" instead of a name.
            var infoString = $"Experiment: {experiment?.Name ?? "-"} \nInstance: {tracker?.Name ?? "-"}";
            infoString += $"\nPlatform: {GetPlatformInfo()}";
            lblInfo.Text = infoString;
        }

        private string GetPlatformInfo()
        {
            // Falls back to "unknown" when no device info provider is registered or it returns
            // null.
            return DependencyService.Get<IDeviceInfoProvider>()?.GetDeviceInfo() ?? "unknown";
        }

        private async void LogoutAndDeleteData()
        {
            ExperimentManager.Instance.LogoutExperiment();
        }

        private async void RefreshExperimentConfig()
        {
            await ExperimentManager.Instance.UpdateExperimentConfiguration();
        }
    }
}
