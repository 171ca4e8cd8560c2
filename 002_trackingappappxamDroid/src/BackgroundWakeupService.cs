/*
 * Runs as a Firebase JobDispatcher job service that wakes the shared app and refreshes its data on
 * a background task. Both service creation and each started job call Wakeup, so the first job
 * after creation starts two refreshes.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Firebase.JobDispatcher;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace trackingapp_appxam.Droid
{
    [Service(Name= "trackingapp_appxam.BackgroundWakeupService")]
    [IntentFilter(new[] { "com.firebase.jobdispatcher.ACTION_EXECUTE" })]
    public class BackgroundWakeupService : JobService
    {
        public override void OnCreate()
        {
            base.OnCreate();

            Wakeup();
        }

        public override bool OnStartJob(IJobParameters jobParameters)
        {
            Toast.MakeText(Application.Context, jobParameters.Tag, ToastLength.Long).Show();

            Wakeup(jobParameters);

            // Returning true tells the dispatcher the job is still running, because the refresh
            // continues on the background task; Wakeup calls JobFinished when it is done.
            return true;
        }

        public override bool OnStopJob(IJobParameters jobParameters)
        {
            App.LogService.LogInfo("BackgroundWakeupService stopped early", false);

            // False asks the dispatcher not to retry the stopped job.
            return false;
        }

        private void Wakeup(IJobParameters jobParameters = null)
        {
            _ = Task.Run(async () =>
            {
                Analytics.TrackEvent("Logservice: " + (App.LogService != null) + " Current: " + (App.Current != null));
                Debug.WriteLine($"FirebaseBackgroundService Wakeup");
                App.LogService?.LogInfo("BackgroundWakeupService Wakeup", false);

                // If the Forms application is null, the member access throws inside this try, and
                // the error is reported instead of escaping the task.
                try
                {
                    await ((App)Xamarin.Forms.Application.Current).RefreshData();
                }
                catch(Exception e)
                {
                    Crashes.TrackError(e);
                }
             
                GC.Collect();

                if (jobParameters != null)
                {
                    JobFinished(jobParameters, false);
                }
            });
        }
    }
}
