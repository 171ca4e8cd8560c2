// Stand-in for Google Play services (activity recognition, maps) and Firebase JobDispatcher as the
// app's Android head calls them: registrations and jobs are kept by SystemServer, and the device
// program delivers activity results and runs jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Location
{
    public class DetectedActivity : Java.Lang.Object
    {
        public const int InVehicle = 0;
        public const int OnBicycle = 1;
        public const int OnFoot = 2;
        public const int Still = 3;
        public const int Unknown = 4;
        public const int Tilting = 5;
        public const int Walking = 7;
        public const int Running = 8;

        public DetectedActivity(int type, int confidence)
        {
            Type = type;
            Confidence = confidence;
        }

        public int Type { get; }

        public int Confidence { get; }
    }

    public class ActivityRecognitionResult : Java.Lang.Object, IParcelable
    {
        const string Extra = "com.google.android.location.internal.EXTRA_ACTIVITY_RESULT";

        public ActivityRecognitionResult(IList<DetectedActivity> probableActivities, long time)
        {
            ProbableActivities = probableActivities;
            Time = time;
        }

        public IList<DetectedActivity> ProbableActivities { get; }

        /// <summary>Milliseconds since the epoch.</summary>
        public long Time { get; }

        public static ActivityRecognitionResult ExtractResult(Intent intent) => intent.GetParcelableExtra(Extra) as ActivityRecognitionResult;

        /// <summary>Puts the result into a broadcast, as Play services does.</summary>
        public void PutInto(Intent intent) => intent.PutExtra(Extra, this);
    }

    public class ActivityRecognitionClient : Java.Lang.Object
    {
        public void RequestActivityUpdates(long detectionIntervalMillis, PendingIntent callbackIntent)
        {
            // The detection interval is ignored here, whereas Play services uses it as the wanted
            // time between updates.
            if (!SystemServer.ActivityRequests.Contains(callbackIntent)) { SystemServer.ActivityRequests.Add(callbackIntent); }
        }

        public void RemoveActivityUpdates(PendingIntent callbackIntent)
        {
            SystemServer.ActivityRequests.Remove(callbackIntent);
        }
    }

    public static class ActivityRecognition
    {
        public static ActivityRecognitionClient GetClient(Activity activity) => new ActivityRecognitionClient();
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMap : Java.Lang.Object
    {
        public List<Marker> Markers { get; } = new List<Marker>();

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options.Position);
            Markers.Add(marker);
            return marker;
        }
    }

    public class MapView : Java.Lang.Object
    {
        readonly GoogleMap map = new GoogleMap();

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            SystemServer.Loop.Post(() => callback.OnMapReady(map));
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        public Marker(LatLng position)
        {
            Position = position;
        }

        public LatLng Position { get; }
    }
}

namespace Firebase.JobDispatcher
{
    public interface IJobParameters
    {
        string Tag { get; }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(IJobParameters jobParameters);

        public abstract bool OnStopJob(IJobParameters jobParameters);

        public override IBinder OnBind(Intent intent) => null;

        /// <summary>Ends a job that OnStartJob left running; a reschedule puts it back on the schedule.</summary>
        public void JobFinished(IJobParameters jobParameters, bool needsReschedule)
        {
            lock (SystemServer.RunningJobs) { SystemServer.RunningJobs.Remove(jobParameters); }
            // A reschedule goes straight back onto the schedule here, whereas Firebase
            // JobDispatcher retries the job later according to its retry strategy.
            if (needsReschedule) { new FirebaseJobDispatcher().Schedule((Job)jobParameters); }
        }
    }

    public enum Lifetime
    {
        UntilNextBoot = 1,
        Forever = 2
    }

    public class JobTrigger
    {
        public int WindowStart { get; set; }
        public int WindowEnd { get; set; }
    }

    public static class Trigger
    {
        public static JobTrigger ExecutionWindow(int windowStart, int windowEnd) => new JobTrigger { WindowStart = windowStart, WindowEnd = windowEnd };
    }

    public class Job : IJobParameters
    {
        public string Tag { get; set; }
        public Type Service { get; set; }
        public Lifetime Lifetime { get; set; }
        public JobTrigger Trigger { get; set; }
        public bool Recurring { get; set; }
        public bool ReplaceCurrent { get; set; }

        public class Builder
        {
            readonly Job job = new Job();

            public Builder SetService<T>(string tag) where T : JobService
            {
                job.Service = typeof(T);
                job.Tag = tag;
                return this;
            }

            public Builder SetLifetime(Lifetime lifetime) { job.Lifetime = lifetime; return this; }

            public Builder SetTrigger(JobTrigger trigger) { job.Trigger = trigger; return this; }

            public Builder SetRecurring(bool recurring) { job.Recurring = recurring; return this; }

            public Builder SetReplaceCurrent(bool replaceCurrent) { job.ReplaceCurrent = replaceCurrent; return this; }

            public Job Build() => job;
        }
    }

    public class FirebaseJobDispatcher
    {
        public const int ScheduleResultSuccess = 0;

        public Job.Builder NewJobBuilder() => new Job.Builder();

        public int Schedule(Job job)
        {
            lock (SystemServer.Jobs)
            {
                var existing = SystemServer.Jobs.FindIndex(j => j.Tag == job.Tag);
                if (existing < 0) { SystemServer.Jobs.Add(job); }
                else if (job.ReplaceCurrent) { SystemServer.Jobs[existing] = job; }
            }
            return ScheduleResultSuccess;
        }

        public int Cancel(string tag)
        {
            lock (SystemServer.Jobs) { SystemServer.Jobs.RemoveAll(j => j.Tag == tag); }
            return 0;
        }

        public int CancelAll()
        {
            lock (SystemServer.Jobs) { SystemServer.Jobs.Clear(); }
            return 0;
        }

        /// <summary>Runs each job's service now; non-recurring jobs are done afterwards.</summary>
        public static void RunAll()
        {
            List<Job> jobs;
            lock (SystemServer.Jobs) { jobs = SystemServer.Jobs.ToList(); }
            foreach (var job in jobs)
            {
                SystemServer.Loop.Post(() =>
                {
                    var service = (JobService)Activator.CreateInstance(job.Service);
                    service.OnCreate();
                    lock (SystemServer.RunningJobs) { SystemServer.RunningJobs.Add(job); }
                    if (!service.OnStartJob(job))
                    {
                        lock (SystemServer.RunningJobs) { SystemServer.RunningJobs.Remove(job); }
                    }
                });
                if (!job.Recurring)
                {
                    lock (SystemServer.Jobs) { SystemServer.Jobs.Remove(job); }
                }
            }
        }
    }

    public static class FirebaseJobDispatcherHelpers
    {
        public static FirebaseJobDispatcher CreateJobDispatcher(Context context) => new FirebaseJobDispatcher();
    }
}

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        /// <summary>
        /// Does nothing here, whereas Acr.UserDialogs keeps track of the activity so that it can
        /// show dialogs on it.
        /// </summary>
        public static void Init(Activity activity)
        {
        }
    }
}
