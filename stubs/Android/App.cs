// Stand-in for Android.App of Mono.Android: application, activity and service lifecycles, and
// notifications that keep their views so a host can press their buttons.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public string Permission { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        internal void Create() => OnCreate(null);
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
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

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual bool OnUnbind(Intent intent)
        {
            return false;
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public virtual void OnDestroy()
        {
        }

        public bool IsForeground { get; private set; }

        public void StartForeground(int id, Notification notification)
        {
            if (id == 0)
            {
                throw new ArgumentException("Notification id must not be 0");
            }
            IsForeground = true;
            foregroundId = id;
            StandInDevice.Notifications.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (IsForeground && removeNotification)
            {
                StandInDevice.Notifications.Cancel(foregroundId);
            }
            IsForeground = false;
        }

        /// <summary>
        /// Android ends the service after the current message: OnDestroy follows on the main
        /// thread.
        /// </summary>
        public void StopSelf()
        {
            Looper.MainLooper.Post(() => Stop());
        }

        int foregroundId;

        internal bool Stop()
        {
            if (!StandInDevice.Services.Remove(GetType()))
            {
                return false;
            }
            StopForeground(true);
            Console.WriteLine("Service destroyed: " + GetType().Name);
            OnDestroy();
            return true;
        }
    }

    public enum NotificationImportance
    {
        Max = 5
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }

        public void EnableLights(bool lights)
        {
        }

        public void SetShowBadge(bool showBadge)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public Android.Widget.RemoteViews ContentView { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    /// <summary>
    /// Keeps the posted notifications by id.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        public readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();
        readonly HashSet<string> channels = new HashSet<string>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            channels.Add(channel.Id);
        }

        public void Notify(int id, Notification notification)
        {
            if (!channels.Contains(notification.ChannelId))
            {
                throw new InvalidOperationException("No channel " + notification.ChannelId);
            }
            Posted[id] = notification;
            Console.WriteLine("Notification posted: " + notification.ContentView);
        }

        public void Cancel(int id)
        {
            if (Posted.Remove(id))
            {
                Console.WriteLine("Notification removed");
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x8000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        Context context;
        Intent intent;
        PendingIntentFlags flags;
        bool service;
        bool sent;

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { context = context, intent = intent, flags = flags, service = true };
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { context = context, intent = intent, flags = flags };
        }

        /// <summary>
        /// Delivers the intent; a OneShot one only the first time.
        /// </summary>
        public void Send()
        {
            if (sent && flags.HasFlag(PendingIntentFlags.OneShot))
            {
                return;
            }
            sent = true;
            if (service)
            {
                context.StartService(intent);
            }
            else
            {
                context.StartActivity(intent);
            }
        }
    }

    /// <summary>
    /// The stand-in device: one folder (ANDROID_STANDIN_DIR, else a folder in the temp folder)
    /// holds its app data, external storage and alarm tones. Launch starts an activity as the
    /// launcher does; Background and Foreground press Home and come back.
    /// </summary>
    public static class StandInDevice
    {
        internal static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        static int StartId;
        public static NotificationManager Notifications { get; private set; }
        public static List<string> Shared { get; } = new List<string>();
        public static Activity Activity { get; private set; }

        public static string Folder(string name)
        {
            var root = System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_DIR") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-standin");
            return System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, name)).FullName;
        }

        /// <summary>
        /// A folder of the app's private data, data/&lt;package&gt;/name.
        /// </summary>
        public static string AppFolder(string name)
        {
            return Folder(System.IO.Path.Combine("data", Context.Package, name));
        }

        public static T Service<T>() where T : Service
        {
            return Services.TryGetValue(typeof(T), out var s) ? (T)s : null;
        }

        /// <summary>
        /// Starts the activity on the calling thread, which becomes the main thread, and runs its
        /// first messages.
        /// </summary>
        public static T Launch<T>() where T : Activity, new()
        {
            Services.Clear();
            Shared.Clear();
            Notifications = new NotificationManager();
            Looper.PrepareMainLooper();
            var activity = new T();
            Activity = activity;
            Application.Context = new Application();
            // The app's private files folder is what .NET calls MyDocuments, as on Xamarin.Android.
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", AppFolder("files"));
            Looper.MainLooper.Post(() =>
            {
                activity.Create();
                activity.Resume();
            });
            Looper.MainLooper.RunFor(300);
            return activity;
        }

        public static void Background()
        {
            Looper.MainLooper.Post(() => Activity.Pause());
            Looper.MainLooper.RunFor(300);
        }

        public static void Foreground()
        {
            Looper.MainLooper.Post(() => Activity.Resume());
            Looper.MainLooper.RunFor(300);
        }

        /// <summary>
        /// Creates the service once (OnCreate) and delivers the intent to OnStartCommand with a
        /// growing startId.
        /// </summary>
        internal static void Start(Type type, Intent intent)
        {
            if (!Services.TryGetValue(type, out var running))
            {
                running = (Service)Activator.CreateInstance(type);
                Services[type] = running;
                Console.WriteLine("Service started: " + type.Name);
                running.OnCreate();
            }
            running.OnStartCommand(intent, 0, ++StartId);
        }

        /// <summary>
        /// The system kills the app's process for memory and recreates the sticky service T: a
        /// new instance is created and started with a null intent.
        /// </summary>
        public static void KillAndRecreate<T>() where T : Service
        {
            Looper.MainLooper.Post(() =>
            {
                Services.Remove(typeof(T));
                Start(typeof(T), null);
            });
            Looper.MainLooper.RunFor(300);
        }

        /// <summary>
        /// The user swipes the app away from the recent tasks.
        /// </summary>
        public static void RemoveTask()
        {
            foreach (var s in new List<Service>(Services.Values))
            {
                Looper.MainLooper.Post(() => s.OnTaskRemoved(null));
            }
            Looper.MainLooper.RunFor(300);
        }
    }
}
