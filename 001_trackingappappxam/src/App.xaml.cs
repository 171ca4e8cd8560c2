/*
 * Sets up the app once at construction: it builds an Autofac container and exposes the resolved
 * services as static properties, asks the platform to enforce permissions, chooses the root page,
 * and starts OneSignal push handling. RegisterDependencies has to run first, because the lifecycle
 * overrides later log through the static LogService. Start, sleep and resume each log an event and
 * begin a data refresh. A single-slot semaphore makes overlapping refreshes run one after another.
 */
using Autofac;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using trackingapp_appxam.DataSources;
using trackingapp_appxam.Notifications;
using trackingapp_appxam.PlatformSpecificInterfaces;
using trackingapp_appxam.Repositories;
using trackingapp_appxam.Services;
using trackingapp_appxam.Views;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace trackingapp_appxam
{
    public partial class App : Xamarin.Forms.Application
    {
        public static MainRepository MainRepository { get; private set; }
        public static LogService LogService { get; private set; }
        public static ITableRepository TableRepository { get; private set; }
        public static IKeyValueRepository KeyValueRepository { get; private set; }

        /// <summary>
        /// One slot means that only one DataSourcesManager update runs at a time, and later callers
        /// wait their turn.
        /// </summary>
        readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        public App()
        {
            InitializeComponent();

            RegisterDependencies();

            CheckPermissions();

            // IsConfigured is read on every call, so calling this again after the study state
            // changes swaps the root page.
            ResetNavigation();

            RegisterOneSignal();
        }

        void RegisterOneSignal()
        {
            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                             .HandleNotificationOpened(HandleNotificationOpened)
                             .EndInit();
        }

        /// <summary>
        /// Static so it can be passed to OneSignal; every opened notification is forwarded to the
        /// shared NotificationHandler.
        /// </summary>
        static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            NotificationHandler.Instance.HandleNotificationAsync(result);
        }

        void CheckPermissions()
        {
            var permissions = DependencyService.Get<IPermissionManager>();

            // DependencyService returns null when no platform registers IPermissionManager, and in
            // that case the check is skipped.
            permissions?.EnforcePermissions();
        }

        public void ResetNavigation()
        {
            if (ExperimentManager.Instance.IsConfigured)
            {
                MainPage = new MainPage();
            }
            else
            {
                MainPage = new ExperimentLogonPage();
            }
        }

        void RegisterDependencies()
        {
            // Autofac's default lifetime creates a new instance per resolve, so TableRepository
            // below is a separate instance from any ITableRepository injected into MainRepository.
            var builder = new ContainerBuilder();

            builder.RegisterType<HttpBaseRepository>().As<IBaseRepository>();
            builder.RegisterType<AppPropsKeyValueRepository>().As<IKeyValueRepository>();
            builder.RegisterType<SQLiteTableRepository>().As<ITableRepository>();

            builder.RegisterType<MainRepository>().As<MainRepository>();
            builder.RegisterType<LogService>().As<LogService>();

            var container = builder.Build();

            MainRepository = container.Resolve<MainRepository>();
            LogService = container.Resolve<LogService>();
            TableRepository = container.Resolve<ITableRepository>();
            KeyValueRepository = container.Resolve<IKeyValueRepository>();
        }

        public async Task RefreshData()
        {
            // The release in finally runs even if Update throws, so a failed refresh never blocks
            // later ones.
            await semaphoreSlim.WaitAsync();
            try
            {
                await DataSourcesManager.Instance.Update();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        protected override void OnStart()
        {
            LogService.LogInfo("Start....");

            // Passes a per-platform app secret string and turns on the Analytics and Crashes
            // services.
            AppCenter.Start("android={Your Android App secret here};" +
                  "uwp={Your UWP App secret here};" +
                  "ios={Your iOS App secret here}",
                  typeof(Analytics), typeof(Crashes));

            // Runs without waiting here; the semaphore orders it after any refresh still in
            // progress.
            RefreshData();
        }

        protected override void OnSleep()
        {
            LogService.LogInfo("Sleep....");

            RefreshData();
        }

        protected override void OnResume()
        {
            LogService.LogInfo("Resume....");

            RefreshData();
        }
    }
}
