// Stand-in for the Android platform bindings (Mono.Android) as the app's Android head calls them:
// each member does the system's part through SystemServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing in this stub, whereas Mono.Android's Dispose releases the object's handle
        /// on its Java peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Process : Object
    {
    }

    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();

        public static Runtime GetRuntime() => runtime;

        public Process Exec(string command)
        {
            SystemServer.Exec(command);
            return new Process();
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Reports an exception that escaped onto the main thread.</summary>
        public static void RaiseThrowable(Exception exception)
        {
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        OMr1 = 27,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API 28 here, whereas Android reports the device's own API level, so
            /// code that branches on SdkInt only ever takes the P path.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Process
    {
        public static void KillProcess(int pid)
        {
            if (pid == Environment.ProcessId)
            {
                SystemServer.End("process killed");
            }
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public class ApplicationInfo
    {
        public string ProcessName => SystemServer.PackageName;
    }

    public class ActivityInfo
    {
        public string ProcessName => SystemServer.PackageName;
    }

    public class PackageManager
    {
        /// <summary>
        /// Ignores the component and the flags and never fails here, whereas PackageManager throws
        /// NameNotFoundException for a component that is not installed.
        /// </summary>
        public ActivityInfo GetActivityInfo(ComponentName component, int flags) => new ActivityInfo();
    }
}

namespace Android.Content
{
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        ClearTask = 0x8000
    }

    /// <summary>The app's assets, files under 002's Assets folder.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(SystemServer.AssetsDir, fileName));
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public Type Component { get; }

        public string Action { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Drops the flags in this stub, whereas Android stores them on the intent for the system
        /// to apply when it starts the activity.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public long GetLongExtra(string name, long defaultValue)
        {
            return extras.TryGetValue(name, out var value) && value is long l ? l : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;
        }

        public Intent Copy()
        {
            var copy = new Intent(null, Component) { Action = Action };
            foreach (var extra in extras) { copy.extras[extra.Key] = extra.Value; }
            return copy;
        }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string ActivityService = "activity";
        public const string LocationService = "location";

        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>
        {
            { NotificationService, new Android.App.NotificationManager() },
            { ActivityService, new Android.App.ActivityManager() },
            { LocationService, new Android.Locations.LocationManager() },
        };

        public AssetManager Assets { get; } = new AssetManager();

        public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();

        public PackageManager PackageManager { get; } = new PackageManager();

        public string PackageName => SystemServer.PackageName;

        /// <summary>
        /// An unknown service name throws KeyNotFoundException in this stub, whereas Android
        /// returns null.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => systemServices[name];

        public Permission CheckSelfPermission(string permission) => SystemServer.CheckPermission(permission);

        public ComponentName StartService(Intent intent)
        {
            SystemServer.StartService(intent);
            return new ComponentName(intent.Component);
        }

        /// <summary>
        /// Same as StartService here. On Android, a service started this way must call
        /// StartForeground within a few seconds, and this stub does not enforce that.
        /// </summary>
        public ComponentName StartForegroundService(Intent intent) => StartService(intent);
    }

    public class ContextWrapper : Context
    {
        /// <summary>The application of this context; its Context is the application context.</summary>
        public ApplicationReference Application { get; } = new ApplicationReference();
    }

    public class ApplicationReference
    {
        public Context Context => Android.App.Application.Context;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>Keeps the broadcast in progress (the device counts it as work) until Finish.</summary>
        public PendingResult GoAsync()
        {
            SystemServer.Loop.OperationStarted();
            return new PendingResult();
        }

        public class PendingResult
        {
            public void Finish() => SystemServer.Loop.OperationCompleted();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : ContextWrapper
    {
        public ComponentName ComponentName => new ComponentName(GetType());

        /// <summary>
        /// Returns a new view for any id here, whereas Android returns null when the layout holds
        /// no view with that id.
        /// </summary>
        public View FindViewById(int id) => new View(id);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>Creates the activity as the system does when it is launched.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            SystemServer.CurrentActivity = this;
            OnCreate(savedInstanceState);
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            SystemServer.Notifications[id] = notification;
        }

        /// <summary>
        /// Removing here drops every ongoing notification, whereas Android drops only the one this
        /// service passed to StartForeground.
        /// </summary>
        public void StopForeground(bool removeNotification)
        {
            if (removeNotification)
            {
                foreach (var id in SystemServer.Notifications.Where(n => n.Value.Ongoing).Select(n => n.Key).ToList())
                {
                    SystemServer.Notifications.Remove(id);
                }
            }
        }

        public void StopSelf()
        {
            SystemServer.StopService(this);
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public bool Ongoing { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The importance argument is dropped here, whereas Android keeps it on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here, whereas Android registers the channel so that notifications posted to
        /// its id can be shown.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Cancel(int id)
        {
            SystemServer.Notifications.Remove(id);
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningAppProcessInfo
        {
            public string ProcessName { get; set; }
            public int Pid { get; set; }
        }

        public IList<RunningAppProcessInfo> RunningAppProcesses => new List<RunningAppProcessInfo>
        {
            new RunningAppProcessInfo { ProcessName = SystemServer.PackageName, Pid = Environment.ProcessId }
        };
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    /// <summary>A registered intent, matched as Android does by request code, action and target class.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(int requestCode, Intent intent)
        {
            RequestCode = requestCode;
            Intent = intent;
        }

        public int RequestCode { get; }

        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(requestCode, intent, flags);

        static PendingIntent Get(int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var existing = SystemServer.PendingIntents.FirstOrDefault(p => p.RequestCode == requestCode && p.Intent.Action == intent.Action && p.Intent.Component == intent.Component);
            if (existing == null)
            {
                existing = new PendingIntent(requestCode, intent.Copy());
                SystemServer.PendingIntents.Add(existing);
            }
            else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
            {
                existing.Intent = intent.Copy();
            }
            return existing;
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        public string Text { get; private set; }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast { Text = text };

        /// <summary>Shows the text on the device's next screen.</summary>
        public void Show()
        {
            lock (SystemServer.Toasts) { SystemServer.Toasts.Add(Text); }
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object, IParcelable
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>UTC time of the fix in milliseconds since the epoch.</summary>
        public long Time { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        /// <summary>
        /// Provider, minimum time and minimum distance are ignored here. Android uses them to
        /// decide which fixes to deliver and how often.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, Android.App.PendingIntent intent)
        {
            if (!SystemServer.LocationRequests.Contains(intent)) { SystemServer.LocationRequests.Add(intent); }
        }

        public void RemoveUpdates(Android.App.PendingIntent intent)
        {
            SystemServer.LocationRequests.Remove(intent);
        }
    }
}

namespace Android.Support.V4.App
{
    using Android.App;

    public static class ActivityCompat
    {
        /// <summary>
        /// Only the permission list is kept: the request code is dropped, and no dialog or result
        /// callback follows. Android instead asks the user and reports the answer to the activity
        /// with that code.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            SystemServer.PendingPermissions = permissions;
        }
    }

    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }

            public Builder SetContentText(string text) { notification.Text = text; return this; }

            /// <summary>
            /// The icon is dropped here, whereas the real builder sets it on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            public Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }

            public Notification Build() => notification;
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => SystemServer.CheckPermission(permission);
    }
}
