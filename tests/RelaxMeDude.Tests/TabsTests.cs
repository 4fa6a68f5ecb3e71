/*
 * Switches through the five bottom tabs, named "0" to "4". It checks the page placed in the main
 * container and the icon swap on each tab. The Home sound pauses away from Home and resumes on
 * return. Tab "4" opens the side menu instead of a page, and a second press closes it again.
 */
using Android.Media;
using RelaxMeDude2.Views;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class TabsTests
    {
        [Fact]
        public void TabsSwapIconsOpenPagesAndPauseHomeSoundAwayFromHome()
        {
            using (var phone = new Phone())
            {
                Assert.True(phone.Run(() => phone.Player?.IsPlaying == true));
                phone.Tab("1");
                Assert.IsType<MyStories>(phone.Home.MainContainer.Children[0]);
                // The selected tab and the home tab each show a different icon than they do by
                // default.
                Assert.True(Phone.Shows(Phone.Find<ImageButton>(phone.Home.MainMenu, b => b.StyleId == "1"), "story.png"));
                Assert.True(Phone.Shows(Phone.Find<ImageButton>(phone.Home.MainMenu, b => b.StyleId == "0"), "Ahome.png"));
                Assert.True(phone.Run(() => phone.Player.State == MediaPlayerState.Paused));
                phone.Tab("2");
                Assert.IsType<MyMixer>(phone.Home.MainContainer.Children[0]);
                phone.Tab("3");
                Assert.IsType<Breathe>(phone.Home.MainContainer.Children[0]);
                phone.Tab("4");
                // The first press on tab "4" slides the menu in to 0, and the second moves it back
                // off screen to a negative offset.
                Assert.True(phone.Run(() => phone.Home.MenuContainer.TranslationX == 0));
                phone.Tab("4");
                Assert.True(phone.Run(() => phone.Home.MenuContainer.TranslationX < 0));
                phone.Tab("0");
                Assert.IsType<MainPage>(phone.Home.MainContainer.Children[0]);
                Assert.True(Phone.Shows(Phone.Find<ImageButton>(phone.Home.MainMenu, b => b.StyleId == "3"), "Abreathe.png"));
                Assert.True(phone.Run(() => phone.Player.IsPlaying));
            }
        }
    }
}
