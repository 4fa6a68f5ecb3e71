// Stand-in for Android.OS of Mono.Android: the main looper that runs the app's main thread,
// bundles, binders, the build version and the external storage folder of the stand-in device.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Message : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.App.StandInDevice.Folder("sdcard"));
    }

    /// <summary>
    /// The main thread's queue. The thread that prepares it runs it, with RunUntil, and it is the
    /// SynchronizationContext there, so awaits in the app come back to the main thread.
    /// </summary>
    public class Looper : Java.Lang.Object
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; private set; }
        public Thread Thread { get; } = Thread.CurrentThread;

        public static void PrepareMainLooper()
        {
            MainLooper = new Looper();
            SynchronizationContext.SetSynchronizationContext(new Context(MainLooper));
        }

        public void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Runs the queued work until done() holds; false if the time ran out first.
        /// </summary>
        public bool RunUntil(Func<bool> done, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                var left = timeoutMs - (int)clock.ElapsedMilliseconds;
                if (left <= 0)
                {
                    return false;
                }
                if (queue.TryTake(out var action, Math.Min(left, 20)))
                {
                    action();
                }
            }
            return true;
        }

        public void RunFor(int ms)
        {
            RunUntil(() => false, ms);
        }

        class Context : SynchronizationContext
        {
            readonly Looper looper;

            public Context(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                looper.Post(() => d(state));
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        public virtual void HandleMessage(Message msg)
        {
        }
    }
}
