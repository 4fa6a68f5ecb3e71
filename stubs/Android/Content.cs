// Stand-in for Android.Content, Android.Content.Res and Android.Util of Mono.Android: contexts
// that start services and activities, intents with their extras, the app's assets and a phone's
// display metrics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        static readonly Lazy<string> package = new Lazy<string>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root.Attribute("package").Value);

        internal static string Package => package.Value;
        public string PackageName => Package;
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources { get; } = new Resources();

        public Java.Lang.Object GetSystemService(string name)
        {
            // Only the notification service is given here, and any other name yields null, while
            // Android returns a manager for each of its known service names.
            return name == NotificationService ? StandInDevice.Notifications : null;
        }

        /// <summary>
        /// As on Android, the service runs on the main thread: it is created once (OnCreate), and
        /// each start reaches OnStartCommand with a growing startId.
        /// </summary>
        public ComponentName StartService(Intent service)
        {
            Android.OS.Looper.MainLooper.Post(() => StandInDevice.Start(service.Component, service));
            return new ComponentName();
        }

        public virtual bool StopService(Intent name)
        {
            return StandInDevice.Services.TryGetValue(name.Component, out var running) && running.Stop();
        }

        /// <summary>
        /// A chooser says what it shares; it is kept in StandInDevice.Shared. The app's running
        /// activity comes back to the front; any other class opens nothing.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser)
            {
                var text = intent.Target.GetStringExtra(Intent.ExtraText);
                Console.WriteLine("Share chooser: " + text);
                StandInDevice.Shared.Add(text);
            }
            else if (intent.Component == StandInDevice.Activity.GetType())
            {
                Android.OS.Looper.MainLooper.Post(() => StandInDevice.Activity.Resume());
            }
            else
            {
                // An intent for any other activity opens nothing in this stub, where Android would
                // start that activity.
                Console.WriteLine("No activity to start: " + intent.Component?.Name);
            }
        }
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Type Component { get; }
        public string Action { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        internal Intent Target { get; private set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            // The title is ignored here, while Android's chooser shows it.
            var chooser = new Intent { Target = target };
            chooser.SetAction(ActionChooser);
            return chooser;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var v) ? v as string : null;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// Opens the files of the app's Assets folder, which the build copies beside the app.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        static string PathOf(string fileName) => Path.Join(AppContext.BaseDirectory, "Assets", fileName);

        public Stream Open(string fileName)
        {
            return File.OpenRead(PathOf(fileName));
        }

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = PathOf(fileName);
            return new AssetFileDescriptor { FileDescriptor = new Java.IO.FileDescriptor { Path = fileName }, Length = new FileInfo(path).Length };
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        public Java.IO.FileDescriptor FileDescriptor { get; internal set; }
        public long StartOffset => 0;
        public long Length { get; internal set; }

        /// <summary>
        /// Closes nothing in this stub.
        /// </summary>
        public void Close()
        {
        }
    }

    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>
    /// A 1080 x 1920 phone screen at density 2.625.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values here, unlike Android, which reports the running device's screen.
        /// </summary>
        public int WidthPixels => 1080;
        public int HeightPixels => 1920;
        public float Density => 2.625f;
    }
}
