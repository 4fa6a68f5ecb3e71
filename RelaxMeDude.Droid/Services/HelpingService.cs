/*
 * Builds and removes the ongoing music-player notification for BackgroundSoundService. Buttons in
 * a custom RemoteViews layout send PendingIntents back to that service, carrying PLAYER_FLAGS,
 * ACTION_TYPE and ACTION_SOURCE as int extras, and tapping the notification body opens
 * MainActivity. MusicNotification only returns the Notification without posting it.
 * MusicNotificationHide cancels by MUSIC_NOTIFICATION_ID, so the caller must post the notification
 * under that id.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using RelaxMeDude2.Configuration;
using RelaxMeDude2.Enums;
using RelaxMeDude2.Models;
using System.Linq;
using Java.Lang;
using static Android.App.Notification;
using Application = Android.App.Application;
using AudioAttributes = Android.Media.AudioAttributes;
using Color = Android.Graphics.Color;

namespace RelaxMeDude.Droid.Services
{
    /// <summary>
    /// Holds no state; both helpers are static and use the application context or the given
    /// service.
    /// </summary>
    public class HelpingService
    {

        /// <summary>
        /// The flags value does two jobs: it is forwarded in the play/pause intent, and it picks
        /// which of two buttons is visible.
        /// </summary>
        public static Notification MusicNotification(ActionView flags=ActionView.InitFlage)
        {


            Intent notificationIntentPlayOrPause
                = new Intent(Application.Context, typeof(BackgroundSoundService));
            Intent notificationIntentForNext = new Intent(Application.Context, typeof(BackgroundSoundService));

            // The next-track intent always carries CloseFlage, whatever flags the caller passed.
            notificationIntentForNext.PutExtra("PLAYER_FLAGS", (int) ActionView.CloseFlage);
            notificationIntentForNext.PutExtra("ACTION_TYPE", (int) SoundAction.PlayNextOrPrevious);
            notificationIntentForNext.PutExtra("ACTION_SOURCE", (int) ActionSource.Notification);


            // The caller's flags travel with the play/pause action, so the service receives the
            // state that was shown when the button was tapped.
            notificationIntentPlayOrPause.PutExtra("PLAYER_FLAGS", (int) flags);
            notificationIntentPlayOrPause.PutExtra("ACTION_TYPE", (int) SoundAction.PlayOrPause);
            notificationIntentPlayOrPause.PutExtra("ACTION_SOURCE", (int) ActionSource.Notification);


            var mNotificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;

            var notificationOptimized
                = new RemoteViews(Application.Context.PackageName, Resource.Layout.small_notification_bar);


            // OneShot means each PendingIntent can be sent only once.
            notificationOptimized.SetOnClickPendingIntent(Resource.Id.player_next_track,
                PendingIntent.GetService(Application.Context, Constants.STOP_MUSIC_NOTIFICATION_REQUEST_CODE, notificationIntentForNext,
                    PendingIntentFlags.OneShot));

            // This button and play_pause get PendingIntents with the same request code and equal
            // intents, so the system resolves them to one PendingIntent. A tap on either sends
            // PlayOrPause.
            notificationOptimized.SetOnClickPendingIntent(Resource.Id.player_previous_track,
                PendingIntent.GetService(Application.Context, Constants.PLAYPAUSE_MUSIC_NOTIFICATION_REQUEST_CODE, notificationIntentPlayOrPause,
                    PendingIntentFlags.OneShot));

            notificationOptimized.SetOnClickPendingIntent(Resource.Id.play_pause,
                PendingIntent.GetService(Application.Context, Constants.PLAYPAUSE_MUSIC_NOTIFICATION_REQUEST_CODE, notificationIntentPlayOrPause,
                    PendingIntentFlags.OneShot));


            // Android 8.0 and later need a channel before posting. The id "c1" must match the
            // builder's channel id, and creating it again with the same id does not add a second
            // channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {

                NotificationChannel notificationChannel
                    = new NotificationChannel("c1", "relax", NotificationImportance.Max);


                notificationChannel.EnableLights(true);
                notificationChannel.SetShowBadge(true);
                mNotificationManager.CreateNotificationChannel(notificationChannel);
            }

            // NewTask is needed because the activity is started from a non-activity context.
            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            intent.SetFlags(ActivityFlags.NewTask);

            // SetOngoing stops the user from swiping the notification away, and
            // SetAutoCancel(false) keeps it after a tap. The light blinks 5000 ms on and 5000 ms
            // off.
            NotificationCompat.Builder mBuilder = new NotificationCompat.Builder(Application.Context, "c1")
                .SetSmallIcon(Resource.Drawable.Icon)
                .SetContentIntent(PendingIntent.GetActivity(Application.Context, 1, intent,
                    PendingIntentFlags.UpdateCurrent))
                .SetPriority(NotificationCompat.PriorityDefault)
                .SetChannelId("c1")
                .SetShowWhen(false)
                .SetAutoCancel(false)
                .SetLights(Color.Tomato.ToArgb(), 5000, 5000)
                .SetBadgeIconType(NotificationCompat.BadgeIconSmall)
                .SetOngoing(true)
                .SetVisibility(NotificationCompat.VisibilityPublic);

            // InitFlage shows only player_previous_track and hides play_pause; any other value does the
            // reverse. Exactly one of the two is visible at a time.
            if (flags==ActionView.InitFlage)
            {
                notificationOptimized.SetViewVisibility(Resource.Id.play_pause, ViewStates.Gone);
                notificationOptimized.SetViewVisibility(Resource.Id.player_previous_track, ViewStates.Visible);
            }
            else
            {
                notificationOptimized.SetViewVisibility(Resource.Id.player_previous_track, ViewStates.Gone);
                notificationOptimized.SetViewVisibility(Resource.Id.play_pause, ViewStates.Visible);
            }
            
            // The custom view replaces the standard title and text layout.
            mBuilder.SetCustomContentView(notificationOptimized);
            return mBuilder.Build();
        }


        /// <summary>
        /// Removes only a notification posted under MUSIC_NOTIFICATION_ID; a notification posted
        /// under any other id stays.
        /// </summary>
        public static void MusicNotificationHide(BackgroundSoundService context)
        {
            var mNotificationManager =
                context.GetSystemService(Context.NotificationService) as NotificationManager;


           
            mNotificationManager.Cancel(Constants.MUSIC_NOTIFICATION_ID);
        }
    }
}
