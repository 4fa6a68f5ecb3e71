using System.IO;
using System.Linq;
using Android.App;
using RelaxMeDude2.Interfaces;
using RelaxMeDude2.Models;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class DepTests
    {
        [Fact]
        public void DepGivesPathAssetsAlarmTonesAndShares()
        {
            using (var phone = new Phone())
            {
                var dep = DependencyService.Get<IService>();
                Assert.Equal(StandInDevice.Folder("sdcard"), dep.GetPath());
                using (var asset = dep.GetFileStreamFromAsset("relax0.mp3"))
                {
                    Assert.Equal(new FileInfo(Path.Combine(System.AppContext.BaseDirectory, "Assets", "relax0.mp3")).Length, asset.Length);
                }
                // The files are written in reverse order, so the assert below shows that tones
                // come back sorted by name.
                File.WriteAllText(Path.Combine(StandInDevice.Folder("alarms"), "Morning.ogg"), "");
                File.WriteAllText(Path.Combine(StandInDevice.Folder("alarms"), "Chime.ogg"), "");
                var tunes = dep.GetRingTunes();
                Assert.Equal(new[] { "Chime", "Morning" }, tunes.Select(t => t.Key));
                Assert.Equal(new[] { "Chime.ogg", "Morning.ogg" }, tunes.Select(t => Path.GetFileName((string)t.Value)));
                Assert.True(phone.Run(() => phone.Player?.IsPlaying == true));
                // The 5000 given here is what the next assert reads back as the player's position.
                dep.MusicAction(ActionView.SeekToFlage, "", 5000, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                Assert.True(phone.Run(() => phone.Player.CurrentPosition == 5000));
                dep.ShareText("hello");
                // Single also proves that only one share was recorded.
                Assert.Equal("hello", StandInDevice.Shared.Single());
            }
        }
    }
}
