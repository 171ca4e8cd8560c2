/*
 * Wipes all app data. It first kills the app's secondary processes, then clears the package with
 * the pm shell command, which also ends the app.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Java.Lang;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Services;

[assembly: Xamarin.Forms.Dependency(typeof(trackingapp_appxam.Droid.AndroidImplementations.AppResetter_Android))]

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    public class AppResetter_Android : IAppResetter
    {
        public Task ResetApp()
        {
            ActivityManager activityManager = (ActivityManager)MainActivity.Current.GetSystemService(Context.ActivityService);
            string processName = MainActivity.Current.ApplicationInfo.ProcessName;
            string mainProcessName = MainActivity.Current.PackageManager.GetActivityInfo(MainActivity.Current.ComponentName, 0).ProcessName;

            foreach (var process in activityManager.RunningAppProcesses)
            {
                // A process is killed only if its name begins with the application's process name
                // and is not the main activity's process. Example: with app process "p", "p:bg" is
                // killed and "p" is kept.
                if (!process.ProcessName.StartsWith(processName) || process.ProcessName == mainProcessName)
                    continue;

                Android.OS.Process.KillProcess(process.Pid);
            }

            Runtime runtime = Runtime.GetRuntime();
            // Uses a hard-coded package name, so it clears only that package.
            runtime.Exec("pm clear almetia.allegro.trackingapp_appxam");
            
            // The work is synchronous, so the task is already complete when it is returned.
            return Task.CompletedTask;
        }
    }
}
