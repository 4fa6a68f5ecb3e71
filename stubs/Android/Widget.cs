// Stand-in for Android.Widget, Android.Views, Android.Graphics and Android.Support.V4.App: the
// notification's remote views keep each view's click intent and visibility.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Tomato => new Color(unchecked((int)0xFFFF6347));

        public int ToArgb()
        {
            return argb;
        }
    }
}

namespace Android.Widget
{
    public class RemoteViews : Java.Lang.Object
    {
        /// <summary>
        /// The package name is ignored here.
        /// </summary>
        public RemoteViews(string packageName, int layoutId)
        {
            LayoutId = layoutId;
        }

        public int LayoutId { get; }
        public Dictionary<int, PendingIntent> Clicks { get; } = new Dictionary<int, PendingIntent>();
        public Dictionary<int, Android.Views.ViewStates> Visibility { get; } = new Dictionary<int, Android.Views.ViewStates>();

        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent)
        {
            Clicks[viewId] = pendingIntent;
        }

        public void SetViewVisibility(int viewId, Android.Views.ViewStates visibility)
        {
            Visibility[viewId] = visibility;
        }

        /// <summary>
        /// The user presses a view: its intent is sent if the view is visible.
        /// </summary>
        public void Press(int viewId)
        {
            if (Visibility.TryGetValue(viewId, out var v) && v != Android.Views.ViewStates.Visible)
            {
                return;
            }
            Clicks[viewId].Send();
        }

        public override string ToString()
        {
            return string.Join(", ", Clicks.Keys.Select(id => StandInResources.Name(id) + (Visibility.TryGetValue(id, out var v) ? " " + v : "")));
        }
    }
}

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public const int PriorityDefault = 0;
        public const int VisibilityPublic = 1;
        public const int BadgeIconSmall = 1;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            /// <summary>
            /// These settings are dropped in this stub; only the channel, the content intent and
            /// the content view reach the Notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetPriority(int pri) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetLights(int argb, int onMs, int offMs) => this;
            public Builder SetBadgeIconType(int icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetVisibility(int visibility) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                notification.ChannelId = channelId;
                return this;
            }

            public Builder SetCustomContentView(Android.Widget.RemoteViews contentView)
            {
                notification.ContentView = contentView;
                return this;
            }

            public Notification Build()
            {
                // Returns the same object on every call, so later setter calls change
                // notifications already built, unlike Android, which builds a new one each time.
                return notification;
            }
        }
    }
}

namespace Android.Widget
{
    /// <summary>
    /// Names a resource id by the app's Resource.Id class, for what the device prints.
    /// </summary>
    public static class StandInResources
    {
        public static string Name(int id)
        {
            var field = System.AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .Where(t => t.FullName.EndsWith(".Resource+Id"))
                .SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
            return field?.Name ?? id.ToString();
        }
    }
}
