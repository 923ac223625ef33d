// Stand-in for android.os of Mono.Android: bundles, and the one UI thread with its message queue
// (Looper, Handler, a SynchronizationContext so async handlers continue on it, and a wait for idle).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }

        public static string Model => "Device stand-in";
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(int capacity) { }

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public ICollection<string> KeySet() => values.Keys;
        public void Remove(string key) => values.Remove(key);
        internal object Raw(string key) => values.TryGetValue(key, out var v) ? v : null;

        /// <summary>The value of a key as a Java object (numbers, booleans and strings boxed), or null.</summary>
        public Java.Lang.Object Get(string key) => Raw(key) switch
        {
            null => null,
            Java.Lang.Object o => o,
            string s => s,
            int i => i,
            long l => l,
            bool b => b,
            double d => d,
            float f => f,
            var other => throw new Java.Lang.ClassCastException(other.GetType().Name + " cannot be cast to java.lang.Object"),
        };
        internal void Put(string key, object value) => values[key] = value;

        private T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutString(string key, string value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;

        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key) => Get(key, 0d);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public int[] GetIntArray(string key) => Get<int[]>(key, null);
        public long[] GetLongArray(string key) => Get<long[]>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
    }

    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// The message loop of a thread. The main looper owns the one UI thread of the device; code that is
    /// not on it posts there through a Handler.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private sealed class Message
        {
            public Action Action;
            public DateTime Due;
            public Handler Owner;
            public long Order;
        }

        private static readonly Lazy<Looper> main = new Lazy<Looper>(() => new Looper());
        [ThreadStatic] private static Looper current;

        private readonly List<Message> queue = new List<Message>();
        private readonly Thread thread;
        private long order;
        private int running;

        /// <summary>Exceptions thrown by messages that no handler of the app took.</summary>
        public static readonly List<System.Exception> Crashes = new List<System.Exception>();

        private Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static Looper MainLooper => main.Value;

        public static Looper MyLooper() => current;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        internal void Enqueue(Handler owner, Action action, long delayMillis)
        {
            lock (queue)
            {
                queue.Add(new Message { Action = action, Due = DateTime.UtcNow.AddMilliseconds(delayMillis), Owner = owner, Order = order++ });
                Monitor.PulseAll(queue);
            }
        }

        internal void RemoveAll(Handler owner)
        {
            lock (queue)
            {
                queue.RemoveAll(m => m.Owner == owner);
            }
        }

        private void Loop()
        {
            current = this;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Message next;
                lock (queue)
                {
                    while (true)
                    {
                        var now = DateTime.UtcNow;
                        next = queue.Where(m => m.Due <= now).OrderBy(m => m.Due).ThenBy(m => m.Order).FirstOrDefault();
                        if (next != null)
                        {
                            queue.Remove(next);
                            running++;
                            break;
                        }
                        var wait = queue.Count == 0 ? 1000 : Math.Max(1, (int)(queue.Min(m => m.Due) - now).TotalMilliseconds);
                        Monitor.Wait(queue, wait);
                    }
                }
                try
                {
                    next.Action();
                }
                catch (System.Exception e)
                {
                    // An exception that the app's handler takes leaves the app running; any other
                    // would close it on a phone, and is kept for the device to show.
                    if (!Android.Runtime.AndroidEnvironment.Raise(e))
                    {
                        lock (Crashes)
                        {
                            Crashes.Add(e);
                        }
                    }
                }
                finally
                {
                    lock (queue)
                    {
                        running--;
                        Monitor.PulseAll(queue);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; exceptions come back to the caller.
        /// The device and the tests act through this, as a user's touch arrives on the UI thread.
        /// </summary>
        public static void Run(Action action)
        {
            var looper = MainLooper;
            if (looper.IsCurrentThread)
            {
                action();
                return;
            }
            System.Exception error = null;
            using var done = new ManualResetEventSlim();
            looper.Enqueue(null, () =>
            {
                try { action(); }
                catch (System.Exception e) { error = e; }
                finally { done.Set(); }
            }, 0);
            done.Wait();
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Waits until the UI thread has had nothing to do for quietMillis (messages due later than
        /// horizonMillis from now don't count), or until timeoutMillis passed. Returns whether it settled.
        /// </summary>
        public static bool WaitIdle(int quietMillis = 100, int timeoutMillis = 10000, int horizonMillis = 1000)
        {
            var looper = MainLooper;
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            var quietSince = DateTime.UtcNow;
            bool wasIdle = false;
            long lastDone = -1;
            while (DateTime.UtcNow < end)
            {
                bool idle;
                // Background work counts too: the thread pool has nothing queued and finished nothing since the last look.
                long done = ThreadPool.CompletedWorkItemCount;
                lock (looper.queue)
                {
                    var horizon = DateTime.UtcNow.AddMilliseconds(horizonMillis);
                    idle = looper.running == 0 && !looper.queue.Any(m => m.Due <= horizon) && ThreadPool.PendingWorkItemCount == 0 && done == lastDone;
                }
                lastDone = done;
                if (idle && !wasIdle)
                {
                    quietSince = DateTime.UtcNow;
                }
                wasIdle = idle;
                if (idle && (DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMillis)
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }
    }

    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper looper;
        public LooperSynchronizationContext(Looper looper) { this.looper = looper; }
        public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(null, () => d(state), 0);
        public override void Send(SendOrPostCallback d, object state) => Looper.Run(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
        public Handler(Looper looper) { this.looper = looper; }

        public Looper Looper => looper;

        public bool Post(Action action)
        {
            looper.Enqueue(this, action, 0);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable) => Post(runnable.Run);

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Enqueue(this, action, delayMillis);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);

    }
}
