/*
 * Tests the sound mixer opened from tab "2". `Sound` takes the image button that is the first
 * child of the i-th grid, and `Players` reads the mixer's private `Mplayers` list through
 * reflection, so the tests can see which players are active. `Open` switches tabs and checks that
 * all 28 sound grids were built. Other test classes reuse these helpers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Plugin.SimpleAudioPlayer;
using RelaxMeDude2.Views;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class MixerTests
    {
        internal static ImageButton Sound(MyMixer mixer, int i) => Phone.All<Grid>(mixer).ElementAt(i).Children[0] as ImageButton;

        /// <summary>
        /// The field holds one player per active sound; players are removed when their sound stops.
        /// </summary>
        internal static List<ISimpleAudioPlayer> Players(MyMixer mixer) => (List<ISimpleAudioPlayer>)typeof(MyMixer).GetField("Mplayers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mixer);

        internal static MyMixer Open(Phone phone)
        {
            phone.Tab("2");
            var mixer = Assert.IsType<MyMixer>(phone.Home.MainContainer.Children[0]);
            // One grid per mixer sound; the startup test also finds 28 saved entries under
            // MIXER_DATA.
            Assert.Equal(28, Phone.All<Grid>(mixer).Count());
            return mixer;
        }

        [Fact]
        public void TapStartsALoopingSoundAndSecondTapStopsIt()
        {
            using (var phone = new Phone())
            {
                var mixer = Open(phone);
                Sound(mixer, 0).SendClicked();
                var player = Assert.Single(Players(mixer));
                Assert.True(player.IsPlaying && player.Loop);
                // The grid's second child is shown while its sound plays.
                Assert.True(Phone.All<Grid>(mixer).ElementAt(0).Children[1].IsVisible);
                Sound(mixer, 0).SendClicked();
                Assert.Empty(Players(mixer));
                Assert.False(player.IsPlaying);
            }
        }

        [Fact]
        public void AtMostThirteenSoundsPlayAndLockedOneOpensPremium()
        {
            using (var phone = new Phone())
            {
                var mixer = Open(phone);
                // Taps sounds 0 to 13, one more than the allowed maximum, so exactly one tap must
                // be refused.
                for (var i = 0; i < 14; i++)
                {
                    Sound(mixer, i).SendClicked();
                }
                Assert.Equal(13, Players(mixer).Count(p => p.IsPlaying));
                // Sound 14 is locked, so tapping it opens the premium page instead of playing.
                Sound(mixer, 14).SendClicked();
                Assert.True(phone.Run(() => phone.Top is Premuim));
            }
        }

        [Fact]
        public void MissingSoundDownloadsWithProgressThenPlays()
        {
            using (var phone = new Phone())
            {
                var mixer = Open(phone);
                // Sound 18 is not on disk at start, so its first tap downloads instead of playing.
                var bar = Phone.All<ProgressBar>(mixer).ElementAt(18);
                Sound(mixer, 18).SendClicked();
                Assert.True(phone.Run(() => (bool)phone.Saved("MIXER_DATA")[18]["Isdownloaded"]));
                Assert.True(phone.Run(() => bar.Progress == 1.0));
                // Mixer downloads go to the device's sdcard folder.
                Assert.True(File.Exists(Path.Combine(Android.App.StandInDevice.Folder("sdcard"), "mix_flute.mp3")));
                // The second tap finds the file and plays it.
                Sound(mixer, 18).SendClicked();
                Assert.True(Assert.Single(Players(mixer)).IsPlaying);
            }
        }
    }
}
