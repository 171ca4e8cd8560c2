/*
 * Starts the shared Forms application inside the launcher activity and prepares the Android side
 * around it: the notification channel used by ForegroundService, process-wide handlers that report
 * unhandled exceptions, and a static Firebase job dispatcher. The static Current and JobDispatcher
 * properties are filled in OnCreate, so they stay null until the activity is first created.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Firebase.JobDispatcher;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static System.Net.WebRequestMethods;
using AlertDialog = Android.App.AlertDialog;

namespace trackingapp_appxam.Droid
{
    [Activity(Label = "trackingapp_appxam", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        public const string ANDROID_CHANNEL_ID = "trackingapp_appxam.Droid";
        public const string ANDROID_CHANNEL_NAME = "AlmeTia Tracking app";

        public static MainActivity Current { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Current = this;

            // Layout resources must be set before base.OnCreate, which uses them to build the tab
            // bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            // Forms, maps and dialogs are initialised before LoadApplication so the shared App can
            // use them while it is constructed.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            UserDialogs.Init(this);

            LoadApplication(new App());

            // On Android 8 and later, the notification that ForegroundService builds with
            // ANDROID_CHANNEL_ID needs this channel to exist.
            CreateNotificationChannel();

            // The handlers are static and outlive this activity, so a recreated activity removes
            // them before adding them, and each error is reported once.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            JobDispatcher = FirebaseJobDispatcherHelpers.CreateJobDispatcher(Application.Context);
        }

        private void CreateNotificationChannel()
        {
            // Channels exist only from API 26 (O); older versions skip this and ignore the channel
            // id.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(ANDROID_CHANNEL_ID, ANDROID_CHANNEL_NAME, NotificationImportance.High)
                {
                    LightColor = 255,
                    LockscreenVisibility = NotificationVisibility.Public
                };
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        private static void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            var exc = new Exception("AndroidEnvironmentOnUnhandledException", e.Exception);
            LogUnhandledException(exc);
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var exc = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
            LogUnhandledException(exc);
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject may be an object that is not an Exception, in which case the as cast
            // yields null and the wrapper has no inner exception.
            var exc = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
            LogUnhandledException(exc);
        }

        internal static void LogUnhandledException(Exception exception)
        {
            // Both reporting calls share one try: if App.LogService is null, App Center has
            // already received the error and the resulting exception is swallowed.
            try
            {
                Crashes.TrackError(exception);

                App.LogService.LogError("Unhandled: " + exception.Message, false);
            }
            catch
            {
            }
        }

        public static FirebaseJobDispatcher JobDispatcher { get; private set; }
    }
}
