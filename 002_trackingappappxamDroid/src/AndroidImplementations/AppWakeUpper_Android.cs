/*
 * Schedules one-shot wake-ups as Firebase JobDispatcher jobs that run BackgroundWakeupService near
 * a target Unix time in milliseconds. The job tag includes that target time, so CancelWakeup must
 * be passed the same timeMs that was scheduled.
 */
using System;
using Firebase.JobDispatcher;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Services;

[assembly: Xamarin.Forms.Dependency(typeof(trackingapp_appxam.Droid.AndroidImplementations.AppWakeUpper_Android))]

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    public class AppWakeUpper_Android : IAppWakeUpper
    {
        public void CancelWakeup(long timeMs)
        {
            MainActivity.JobDispatcher.Cancel($"trackingapp-appxam_wakeup_{timeMs}");
        }

        public void CancelAllWakeups()
        {
            // Cancels every job scheduled through MainActivity.JobDispatcher, not only the ones
            // tagged as wake-ups.
            MainActivity.JobDispatcher.CancelAll();
        }

        public void ScheduleWakeup(long timeMs)
        {
            long currentTimeMs = Utils.CurrentUnixTime;

            // The window runs from the whole seconds left until the target to 60 seconds later.
            // Example: a target 120,000 ms ahead gives 120 to 180 s. Integer division truncates,
            // and a target in the past gives a negative lower bound.
            int executionLowerInSeconds = Convert.ToInt32((timeMs - currentTimeMs) / 1000);
            int executionUpperInSeconds = Convert.ToInt32((timeMs - currentTimeMs) / 1000) + 60;

            var constraintExecutionWindow = Trigger.ExecutionWindow(executionLowerInSeconds, executionUpperInSeconds);

            // Lifetime.Forever keeps the job across device reboots. With SetReplaceCurrent(false),
            // scheduling the same timeMs twice keeps the job that already exists.
            Job job = MainActivity.JobDispatcher.NewJobBuilder()
                                .SetService<BackgroundWakeupService>($"trackingapp-appxam_wakeup_{timeMs}") // the JobService that will be called
                                .SetLifetime(Lifetime.Forever)
                                .SetTrigger(constraintExecutionWindow)
                                .SetRecurring(false)
                                .SetReplaceCurrent(false)
                                .Build();

            MainActivity.JobDispatcher.Schedule(job);
        }
    }
}
