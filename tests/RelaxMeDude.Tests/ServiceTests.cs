/*
 * Tests the Android background sound service through the notification it posts. When the app goes
 * to the background while sound plays, a single notification appears whose buttons send their
 * presses to the service. The second test shows that removing the task stops the service only when
 * nothing is playing and the app is minimized, and that the app's flags and last action source are
 * reset then.
 */
using System.Linq;
using Android.App;
using Android.Media;
using Android.Views;
using RelaxMeDude.Droid;
using RelaxMeDude2.Models;
using RelaxMeDude2.Views;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void BackgroundPostsNotificationWhoseButtonsReachTheService()
        {
            using (var phone = new Phone())
            {
                Assert.True(phone.Run(() => phone.Player?.IsPlaying == true));
                StandInDevice.Background();
                var views = StandInDevice.Notifications.Posted.Values.Single().ContentView;
                // Only one notification is posted; its play and pause button is shown while sound
                // plays.
                Assert.Equal(ViewStates.Visible, views.Visibility[Resource.Id.play_pause]);
                Assert.True(phone.Player.IsPlaying);
                views.Press(Resource.Id.play_pause);
                Assert.True(phone.Run(() => phone.Player.State == MediaPlayerState.Paused));
                StandInDevice.Notifications.Posted.Values.Single().ContentIntent.Send();
                // The notification's content intent brings the app back out of the minimized
                // state.
                Assert.True(phone.Run(() => !App.IsMinimized));
                views.Press(Resource.Id.player_next_track);
                // The next-track button removes the notification and records the notification as
                // the source of the last action.
                Assert.True(phone.Run(() => StandInDevice.Notifications.Posted.Count == 0));
                Assert.Equal(ActionSource.Notification, App.currentStatus.MactionSource);
                StandInDevice.Foreground();
                Assert.Equal(MediaPlayerState.Paused, phone.Player.State);
                StandInDevice.KillAndRecreate<BackgroundSoundService>();
                // After the service is killed, the device creates it again.
                Assert.NotNull(StandInDevice.Service<BackgroundSoundService>());
            }
        }

        [Fact]
        public void TaskRemovalWhileIdleStopsServiceAndResetsFlags()
        {
            using (var phone = new Phone())
            {
                Assert.True(phone.Run(() => phone.Player?.IsPlaying == true));
                StandInDevice.RemoveTask();
                // Task removal while sound plays in the foreground leaves the service running.
                Assert.NotNull(StandInDevice.Service<BackgroundSoundService>());
                Phone.Find<MainPage>(phone.Home).ButtonPlayer.SendClicked();
                StandInDevice.Background();
                Assert.True(App.IsMinimized);
                StandInDevice.RemoveTask();
                Assert.Null(StandInDevice.Service<BackgroundSoundService>());
                Assert.False(App.IsMinimized || App.IsPlaying);
                Assert.Equal(ActionSource.KilledBoth, App.currentStatus.MactionSource);
            }
        }
    }
}
