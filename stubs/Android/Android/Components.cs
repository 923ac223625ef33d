// Stand-in for Android's services, broadcast receivers and the job scheduler (android.app, android.app.job,
// android.content): broadcasts reach the app's receivers on the UI thread; scheduled jobs are kept for the
// device, which runs one when asked (the clock does not).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
        public string Permission { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>The app's classes (from the loaded assemblies) that derive from baseType.</summary>
        internal static IEnumerable<Type> AppTypes(Type baseType) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a != typeof(BroadcastReceiver).Assembly)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract);

        /// <summary>
        /// The receivers of the app that a broadcast reaches: the one an explicit intent names, or those
        /// whose intent filter lists the action (unless the intent is meant for another app).
        /// </summary>
        internal static List<Type> ReceiversFor(Intent intent)
        {
            if (intent.Component?.Type != null)
            {
                return new List<Type> { intent.Component.Type };
            }
            if (intent.Action == null || (intent.Package != null && intent.Package != Host.PackageName))
            {
                return new List<Type>();
            }
            return AppTypes(typeof(BroadcastReceiver))
                .Where(t => t.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                .ToList();
        }

        /// <summary>Runs each receiver the broadcast reaches on the UI thread, as the system does.</summary>
        internal static void Deliver(Intent intent)
        {
            foreach (var type in ReceiversFor(intent))
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                    receiver.OnReceive(Android.App.Application.Context, new Intent(intent));
                });
            }
        }
    }
}

namespace Android.App
{
    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }
}

namespace Android.App.Job
{
    public enum NetworkType { None = 0, Any = 1, Unmetered = 2, NotRoaming = 3, Cellular = 4 }

    public class JobInfo : Java.Lang.Object
    {
        private JobInfo() { }

        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public long IntervalMillis { get; private set; }
        public bool IsPeriodic { get; private set; }
        public NetworkType NetworkType { get; private set; }
        public bool IsPersisted { get; private set; }

        public override string ToString() => "job " + Id + ": " + Service.ClassName + (IsPeriodic ? " every " + TimeSpan.FromMilliseconds(IntervalMillis) : string.Empty);

        public class Builder : Java.Lang.Object
        {
            private readonly JobInfo info = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                info.Id = jobId;
                info.Service = jobService;
            }

            public Builder SetPeriodic(long intervalMillis)
            {
                info.IsPeriodic = true;
                info.IntervalMillis = intervalMillis;
                return this;
            }

            public Builder SetRequiredNetworkType(NetworkType networkType) { info.NetworkType = networkType; return this; }
            public Builder SetPersisted(bool isPersisted) { info.IsPersisted = isPersisted; return this; }
            public JobInfo Build() => info;
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(int jobId) { JobId = jobId; }
        public int JobId { get; }
    }

    public abstract class JobService : Service
    {
        internal Action<bool> finished;

        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule) => finished?.Invoke(wantsReschedule);
    }

    /// <summary>The jobs the app scheduled; the device runs one when asked.</summary>
    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;
        public const int ResultFailure = 0;

        private static readonly Dictionary<int, JobInfo> jobs = new Dictionary<int, JobInfo>();

        internal JobScheduler() { }

        /// <summary>The scheduled jobs.</summary>
        public static IList<JobInfo> Jobs { get { lock (jobs) { return jobs.Values.ToList(); } } }

        public IList<JobInfo> AllPendingJobs => Jobs;

        public int Schedule(JobInfo job)
        {
            lock (jobs)
            {
                jobs[job.Id] = job;
            }
            Host.Raise("scheduled " + job);
            return ResultSuccess;
        }

        public void Cancel(int jobId)
        {
            lock (jobs)
            {
                jobs.Remove(jobId);
            }
        }

        /// <summary>
        /// Runs a scheduled job as the system would: makes its service, calls OnStartJob on the UI
        /// thread, and waits until the job says it finished (or OnStartJob returned false).
        /// Returns false when the job did not finish within the timeout.
        /// </summary>
        public static bool Run(int jobId, int timeoutMillis = 60000)
        {
            JobInfo job;
            lock (jobs)
            {
                if (!jobs.TryGetValue(jobId, out job))
                {
                    throw new ArgumentException("No job " + jobId);
                }
            }
            using var done = new ManualResetEventSlim();
            var parameters = new JobParameters(jobId);
            JobService service = null;
            Looper.Run(() =>
            {
                service = (JobService)Activator.CreateInstance(job.Service.Type);
                service.finished = reschedule => done.Set();
                service.OnCreate();
                if (!service.OnStartJob(parameters))
                {
                    done.Set();
                }
            });
            bool finished = done.Wait(timeoutMillis);
            if (!finished)
            {
                Looper.Run(() => service.OnStopJob(parameters));
            }
            Looper.Run(service.OnDestroy);
            if (!job.IsPeriodic)
            {
                lock (jobs)
                {
                    jobs.Remove(jobId);
                }
            }
            return finished;
        }
    }
}
