/*
 * Clearing all saved properties makes startup seed the lists again: 28 mixer sounds, stories with
 * the download lock image and no subscription, with scene 0's sound looping.
 */
using Xunit;

namespace RelaxMeDude.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartSeedsContentAndLoopsSceneZero()
        {
            using (var phone = new Phone(p => p.Clear()))
            {
                Assert.True(phone.Run(() => phone.Player?.IsPlaying == true));
                Assert.Equal("relax0.mp3", phone.Player.DataSource);
                Assert.True(phone.Player.Looping);
                Assert.Equal(28, phone.Saved("MIXER_DATA").Count);
                Assert.Equal("download.png", (string)phone.Saved("MY_STORY")[0]["LockImage"]);
                Assert.False(phone.SavedFlag("HAS_SUBSCRIPTION"));
            }
        }
    }
}
