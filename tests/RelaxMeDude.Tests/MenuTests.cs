/*
 * Exercises the side menu, opened with tab "4". `Tap` finds the menu row whose label has the given
 * text, fires that row's first tap recognizer and waits briefly for the handler to run. `Close`
 * pops the modal page and waits until none is on top. The test then checks each entry in turn:
 * links, the share text, the About and FeedBack pages, and the premium page.
 */
using System.Linq;
using Android.App;
using RelaxMeDude2.Views;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class MenuTests
    {
        public static void Tap(Phone phone, string name)
        {
            // A row is matched by any of its labels having exactly the given text.
            var row = Phone.Find<StackLayout>(phone.Home.MenuContainer, r => r.Children.OfType<Label>().Any(l => l.Text == name));
            ((TapGestureRecognizer)row.GestureRecognizers[0]).SendTapped(row);
            phone.Wait(100);
        }

        static void Close(Phone phone)
        {
            phone.Top.Navigation.PopModalAsync();
            Assert.True(phone.Run(() => phone.Top == null));
        }

        [Fact]
        public void MenuOpensLinksSharesAboutFeedbackAndPremium()
        {
            using (var phone = new Phone())
            {
                phone.Tab("4");
                Tap(phone, "Rate Us");
                // Rate Us opens the store listing of this app.
                Assert.Equal("https://play.google.com/store/apps/details?id=com.relaxmedude.sleepsounds", Xamarin.Forms.Forms.Links.Last());
                Tap(phone, "More Apps");
                Assert.Contains("developer?id=", Xamarin.Forms.Forms.Links.Last());
                Tap(phone, "Share");
                Assert.Contains("#Relaxing", StandInDevice.Shared.Single());
                Tap(phone, "About Us");
                // About and FeedBack both open an About page; the label text tells them apart.
                Assert.Contains(Phone.All<Label>(Assert.IsType<About>(phone.Top)), l => l.Text == "About");
                // Closes the modal so the next tap reaches the menu rather than the About page.
                Close(phone);
                Tap(phone, "FeedBack");
                Assert.Contains(Phone.All<Label>(Assert.IsType<About>(phone.Top)), l => l.Text == "FeedBack");
                Close(phone);
                Tap(phone, "Subscription");
                Assert.IsType<Premuim>(phone.Top);
            }
        }
    }
}
