using Android.App;
using RelaxMeDude.Droid;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartSeedsContentAndLoopsSceneZero()
        {
            using (var phone = new Phone())
            {
                Assert.True(phone.Run(() => phone.Player?.IsPlaying == true));
                Assert.Equal("relax0.mp3", phone.Player.DataSource);
                Assert.True(phone.Player.Looping);
                Assert.Equal(28, phone.Saved("MIXER_DATA").Count);
            }
        }
    }
}
