/*
 * Provides the root tab page shown once a study is joined. Each time it appears, it adds or
 * removes the debug tab to match the current experiment's IsDebug flag.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using trackingapp_appxam.Views;

namespace trackingapp_appxam
{
    public partial class MainPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        public void NavigateToPage<T>() where T : Page
        {
            // First throws InvalidOperationException when no tab of type T exists, for example
            // DebugPage after it has been removed.
            CurrentPage = Children.First(p => p is T);
        }

        protected override void OnAppearing()
        {
            SetDebugPageVisibility();

            base.OnAppearing();
        }

        void SetDebugPageVisibility()
        {
            // With no current experiment, the tabs stay as they are.
            if (ExperimentManager.Instance.CurrentExperiment == null) { return; }

            var debugPage = Children.FirstOrDefault(p => p is DebugPage);

            // If IsDebug is true and there is no debug tab, one is appended; if it is false and a
            // tab exists, that tab is removed. Otherwise nothing changes, so repeated appearances
            // never add a duplicate.
            if (ExperimentManager.Instance.CurrentExperiment.IsDebug && debugPage == null)
            {
                Children.Add(new DebugPage() { Title = "Debug" });
            }
            else if (!ExperimentManager.Instance.CurrentExperiment.IsDebug && debugPage != null)
            {
                Children.Remove(debugPage);
            }
        }
    }
}
