/*
 * Walks the story player through its controls. Setup marks each saved story as downloaded and
 * points its Uri at the bundled story1.mp3, so tapping tile 0 opens the PlayView directly. The
 * player is read from the private `Mplayer` field, and buttons and labels are taken by their order
 * in the view: 0 goes back, 1 shares, 2 mutes, 3 seeks back, 4 plays or pauses, 5 seeks forward
 * and 6 stops. The test ends by checking that the label timer stops once the view is left.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Plugin.SimpleAudioPlayer;
using RelaxMeDude2.Views;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void StoryPlayerPlaysSeeksMutesStopsSharesAndGoesBack()
        {
            using (var phone = new Phone(p => Phone.Edit(p, "MY_STORY", s =>
            {
                s["IsDownloaded"] = true;
                s["Uri"] = Path.Combine(System.AppContext.BaseDirectory, "content", "story1.mp3");
            })))
            {
                phone.Tab("1");
                StoriesTests.TapTile(phone, 0);
                var view = Assert.IsType<PlayView>(phone.Home.MainContainer.Children[0]);
                var player = (ISimpleAudioPlayer)typeof(PlayView).GetField("Mplayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
                var buttons = Phone.All<ImageButton>(view).ToList();
                var labels = Phone.All<Label>(view).ToList();
                Assert.True(player.IsPlaying);
                // Waits until the position label has moved off 00:00, which shows its timer is
                // running.
                Assert.True(phone.Run(() => labels[1].Text != "00:00"));
                Assert.StartsWith("00:3", labels[2].Text);
                buttons[2].SendClicked();
                // Mute sets the volume to 0 and a second press restores 0.5.
                Assert.Equal(0.0, player.Volume);
                Assert.True(Phone.Shows(buttons[2], "voldown.png"));
                buttons[2].SendClicked();
                Assert.Equal(0.5, player.Volume);
                buttons[5].SendClicked();
                // Forward adds 15 seconds: from about 1 to 3 seconds in, it lands between 16 and
                // 18.
                Assert.InRange(player.CurrentPosition, 16, 18);
                buttons[3].SendClicked();
                Assert.InRange(player.CurrentPosition, 1, 3);
                buttons[4].SendClicked();
                Assert.False(player.IsPlaying);
                // While paused the button shows the play icon.
                Assert.True(Phone.Shows(buttons[4], "play.png"));
                var paused = player.CurrentPosition;
                buttons[5].SendClicked();
                // Seeking works while paused too: exactly +15 and then -15 from the paused
                // position, to three decimal places.
                Assert.Equal(paused + 15, player.CurrentPosition, 3);
                buttons[3].SendClicked();
                Assert.Equal(paused, player.CurrentPosition, 3);
                buttons[4].SendClicked();
                Assert.True(player.IsPlaying);
                buttons[6].SendClicked();
                Assert.False(player.IsPlaying);
                // Stop halts playback, rewinds to 0 and puts 00:40 back in the second label.
                Assert.Equal(0, player.CurrentPosition);
                Assert.Equal("00:40", labels[2].Text);
                buttons[1].SendClicked();
                Assert.Contains(Android.App.StandInDevice.Shared, t => t.Contains("#Insomnia"));
                buttons[4].SendClicked();
                // Back returns the main container to the stories list.
                buttons[0].SendClicked();
                Assert.IsType<MyStories>(phone.Home.MainContainer.Children[0]);
                phone.Wait(100);
                // Blanks the label after leaving; it staying blank a second later shows the view
                // no longer updates it.
                labels[1].Text = "";
                phone.Wait(1000);
                Assert.Equal("", labels[1].Text);
            }
        }
    }
}
