// Stand-in for the Android system as the app's Android head uses it (no Android SDK or device
// here): the main thread's loop, the installed package and its data folder, granted permissions,
// running services, the ongoing notification, location and activity registrations and the
// scheduled and running jobs and the toasts shown. The device program (stubs/device) drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.OS
{
    /// <summary>The main thread: runs posted work one item at a time, as Android's main looper.</summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int operations;
        int executing;

        public MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public Thread Thread { get; }

        /// <summary>Set when the app ends: later work is dropped.</summary>
        public bool Ended { get; set; }

        /// <summary>Called with an exception that escaped a work item.</summary>
        public Action<Exception> Crashed { get; set; }

        /// <summary>Called after each work item.</summary>
        public Action AfterEach { get; set; }

        public DateTime LastActivity { get; private set; } = DateTime.UtcNow;

        /// <summary>Async void methods still running.</summary>
        public int Operations => operations;

        public bool IsBusy => queue.Count > 0 || executing > 0;

        public bool IsMainThread => Thread.CurrentThread == Thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public void Post(Action action)
        {
            if (Ended) { return; }
            LastActivity = DateTime.UtcNow;
            queue.Add(action);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                while (!done.Wait(100)) { if (Ended) { return; } }
                if (error != null) { throw error; }
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            LastActivity = DateTime.UtcNow;
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Marks work outside the loop (a browser, a sensor) as activity.</summary>
        public void Touch() => LastActivity = DateTime.UtcNow;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                if (Ended) { continue; }
                Interlocked.Increment(ref executing);
                try
                {
                    action();
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
                finally
                {
                    LastActivity = DateTime.UtcNow;
                    Interlocked.Decrement(ref executing);
                }
            }
        }
    }

    /// <summary>The system's side of the phone for the one installed app.</summary>
    public static class SystemServer
    {
        static int startId;

        public static MainLoop Loop { get; set; }

        public static string PackageName { get; set; }

        /// <summary>The app's private data folder.</summary>
        public static string DataDir { get; set; }

        public static string AssetsDir { get; set; }

        /// <summary>Permissions the manifest declares.</summary>
        public static HashSet<string> Declared { get; } = new HashSet<string>();

        public static HashSet<string> Granted { get; } = new HashSet<string>();

        /// <summary>The permissions asked for and not yet answered, or null.</summary>
        public static string[] PendingPermissions { get; set; }

        public static Activity CurrentActivity { get; set; }

        public static Xamarin.Forms.Application App { get; set; }

        /// <summary>Set when the app's process ends (a crash or pm clear).</summary>
        public static Action<string> AppEnded { get; set; }

        public static Dictionary<Type, Service> Services { get; } = new Dictionary<Type, Service>();

        public static SortedDictionary<int, Notification> Notifications { get; } = new SortedDictionary<int, Notification>();

        public static List<PendingIntent> PendingIntents { get; } = new List<PendingIntent>();

        public static List<PendingIntent> LocationRequests { get; } = new List<PendingIntent>();

        public static List<PendingIntent> ActivityRequests { get; } = new List<PendingIntent>();

        public static List<Firebase.JobDispatcher.Job> Jobs { get; } = new List<Firebase.JobDispatcher.Job>();

        /// <summary>Jobs whose service said it is still working, until it calls JobFinished.</summary>
        public static List<Firebase.JobDispatcher.IJobParameters> RunningJobs { get; } = new List<Firebase.JobDispatcher.IJobParameters>();

        /// <summary>Toasts shown since the device last printed the screen.</summary>
        public static List<string> Toasts { get; } = new List<string>();

        static string PermissionsFile => Path.Combine(DataDir, "granted_permissions");

        /// <summary>Reads what the app was granted before.</summary>
        public static void LoadGranted()
        {
            Granted.Clear();
            if (File.Exists(PermissionsFile))
            {
                Granted.UnionWith(File.ReadAllLines(PermissionsFile).Where(l => l.Length > 0));
            }
        }

        /// <summary>Answers the open permission request; only declared permissions are granted.</summary>
        public static void AnswerPermissions(bool allow)
        {
            if (PendingPermissions == null) { return; }
            if (allow)
            {
                Granted.UnionWith(PendingPermissions.Where(Declared.Contains));
                Directory.CreateDirectory(DataDir);
                File.WriteAllLines(PermissionsFile, Granted);
            }
            PendingPermissions = null;
        }

        public static Content.PM.Permission CheckPermission(string permission)
        {
            return Granted.Contains(permission) ? Content.PM.Permission.Granted : Content.PM.Permission.Denied;
        }

        /// <summary>Starts a service as startService does: created once, then given the intent.</summary>
        public static void StartService(Intent intent)
        {
            Loop.Post(() =>
            {
                if (!Services.TryGetValue(intent.Component, out var service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    Services[intent.Component] = service;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++startId);
            });
        }

        public static void StopService(Service service)
        {
            Loop.Post(() =>
            {
                if (Services.Remove(service.GetType()))
                {
                    service.OnDestroy();
                }
            });
        }

        /// <summary>Sends a broadcast to the receiver that a PendingIntent names, on the main thread.</summary>
        public static void Broadcast(PendingIntent pendingIntent, Action<Intent> fill)
        {
            var intent = pendingIntent.Intent.Copy();
            fill(intent);
            Loop.Post(() =>
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(intent.Component);
                receiver.OnReceive(Application.Context, intent);
            });
        }

        /// <summary>Runs a shell command of the app (only pm clear of its own package is known).</summary>
        public static void Exec(string command)
        {
            if (command.Trim() == "pm clear " + PackageName)
            {
                End("data cleared");
                if (Directory.Exists(DataDir)) { Directory.Delete(DataDir, true); }
                return;
            }
            throw new IOException("Cannot run program \"" + command + "\"");
        }

        /// <summary>Ends the app's process: its work stops, its registrations and services go.</summary>
        public static void End(string why)
        {
            if (Loop.Ended) { return; }
            Loop.Ended = true;
            SQLite.SQLiteAsyncConnection.ResetPool();
            Services.Clear();
            lock (RunningJobs) { RunningJobs.Clear(); }
            Notifications.Clear();
            LocationRequests.Clear();
            ActivityRequests.Clear();
            PendingIntents.Clear();
            PendingPermissions = null;
            AppEnded?.Invoke(why);
        }
    }
}
