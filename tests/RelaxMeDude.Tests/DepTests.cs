using System.IO;
using System.Linq;
using Android.App;
using RelaxMeDude2.Interfaces;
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
                File.WriteAllText(Path.Combine(StandInDevice.Folder("alarms"), "Morning.ogg"), "");
                File.WriteAllText(Path.Combine(StandInDevice.Folder("alarms"), "Chime.ogg"), "");
                Assert.Equal(new[] { "Chime", "Morning" }, dep.GetRingTunes().Select(t => t.Key));
                dep.ShareText("hello");
                Assert.Equal("hello", StandInDevice.Shared.Single());
            }
        }
    }
}
