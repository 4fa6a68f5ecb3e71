/*
 * Covers the subscription flow. Purchases succeed only for product ids placed in
 * `InAppBillingImplementation.GrantedProducts`, so a test controls which plans go through. A
 * granted plan must save HAS_SUBSCRIPTION and set IsItemPurchased on every item of the three saved
 * lists. Other tests check that a purchase from the mixer or the stories page reloads that page
 * once. At startup the app checks the saved subscription again: it keeps the unlocks when any
 * granted plan is found and relocks everything otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Android.App;
using Plugin.InAppBilling;
using RelaxMeDude2.Configuration;
using RelaxMeDude2.Views;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class PremiumTests
    {
        /// <summary>
        /// The three saved lists whose items carry an IsItemPurchased flag.
        /// </summary>
        static readonly string[] Lists = { "MIXER_DATA", "MY_STORY", "MY_SLIDER_CONTENT" };

        static bool AllPurchased(Phone phone, bool purchased) => Lists.All(k => phone.Saved(k).All(i => (bool)i["IsItemPurchased"] == purchased));

        /// <summary>
        /// A device whose last start saved a subscription with everything unlocked.
        /// </summary>
        static void Subscribed(Dictionary<string, object> properties)
        {
            properties["HAS_SUBSCRIPTION"] = true;
            foreach (var k in Lists)
            {
                Phone.Edit(properties, k, i => i["IsItemPurchased"] = true);
            }
        }

        static void Buy(Phone phone, string plan)
        {
            Phone.Find<Button>(phone.Top, b => b.Text == plan).SendClicked();
            // Gives the purchase handler time to finish before the next step.
            phone.Wait(200);
        }

        [Fact]
        public void UnpaidPlansUnlockNothingAndAGrantedOneUnlocksAllAndReloadsHome()
        {
            using (var phone = new Phone())
            {
                phone.Tab("4");
                MenuTests.Tap(phone, "Subscription");
                Buy(phone, "3 Days Free Trail");
                Buy(phone, "Monthly Premium");
                Buy(phone, "Yearly Premium");
                // None of the three plans was granted, so nothing is saved as bought.
                Assert.False(phone.SavedFlag("HAS_SUBSCRIPTION"));
                Assert.False((bool)phone.Saved("MY_STORY")[2]["IsItemPurchased"]);
                InAppBillingImplementation.GrantedProducts.Add(Constants.YEARLY_SUBSCRIPTION_ID);
                Buy(phone, "Yearly Premium");
                Assert.True(phone.Run(() => phone.SavedFlag("HAS_SUBSCRIPTION")));
                Assert.True(AllPurchased(phone, true));
                Phone.Find<ImageButton>(phone.Top).SendClicked();
                Assert.True(phone.Run(() => phone.Top == null));
                // After the unlock, scene 1 on Home plays its own sound instead of pausing.
                Phone.All<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>(phone.Home).Last().Position = 1;
                Assert.True(phone.Run(() => phone.Player.DataSource == "relax1.mp3" && phone.Player.IsPlaying));

                // Restarting keeps the saved titles, and story 3 can now be downloaded and opened.
                phone.Restart();
                Assert.Equal("Desert Stars", (string)phone.Saved("MY_STORY")[3]["Title"]);
                phone.Tab("1");
                StoriesTests.Download(phone, 3);
                StoriesTests.TapTile(phone, 3);
                Assert.IsType<PlayView>(phone.Home.MainContainer.Children[0]);
            }
        }

        static void BuyAndGoBack(Phone phone)
        {
            Assert.True(phone.Run(() => phone.Top is Premuim));
            Buy(phone, "Monthly Premium");
            Phone.Find<ImageButton>(phone.Top).SendClicked();
            // Closing the premium page with its image button leaves no modal on top.
            Assert.True(phone.Run(() => phone.Top == null));
        }

        [Fact]
        public void PurchaseFromTheMixerReloadsItOnceAndUnlocksStories()
        {
            using (var phone = new Phone(p => InAppBillingImplementation.GrantedProducts.Add(Constants.MONTHLY_SUBSCRIPTION_ID)))
            {
                phone.Tab("1");
                StoriesTests.Download(phone, 2);
                var mixer = MixerTests.Open(phone);
                MixerTests.Sound(mixer, 0).SendClicked();
                // Sound 0 plays; sound 15 is locked and opens the premium page.
                MixerTests.Sound(mixer, 15).SendClicked();
                BuyAndGoBack(phone);
                // The purchase reloads the mixer, which stops and drops every active player.
                Assert.True(phone.Run(() => MixerTests.Players(mixer).Count == 0));
                Assert.Equal(28, Phone.All<Grid>(mixer).Count());
                MixerTests.Sound(mixer, 15).SendClicked();
                StandInDevice.Background();
                StandInDevice.Foreground();
                phone.Wait(300);
                // Going to the background and back does not build the grids a second time: still
                // 28, and the one new player keeps playing.
                Assert.Equal(28, Phone.All<Grid>(mixer).Count());
                Assert.True(Assert.Single(MixerTests.Players(mixer)).IsPlaying);
                phone.Tab("1");
                // The same purchase also unlocks the already downloaded story 2.
                StoriesTests.TapTile(phone, 2);
                Assert.IsType<PlayView>(phone.Home.MainContainer.Children[0]);
            }
        }

        [Fact]
        public void PurchaseFromStoriesUnlocksTheStoryOnScreen()
        {
            using (var phone = new Phone(p => InAppBillingImplementation.GrantedProducts.Add(Constants.MONTHLY_SUBSCRIPTION_ID)))
            {
                phone.Tab("1");
                StoriesTests.Download(phone, 2);
                StoriesTests.TapTile(phone, 2);
                BuyAndGoBack(phone);
                StoriesTests.TapTile(phone, 2);
                Assert.IsType<PlayView>(phone.Home.MainContainer.Children[0]);
            }
        }

        [Fact]
        public void SubscriptionRecheckKeepsUnlocksForAnyPlanFound()
        {
            using (var phone = new Phone(p =>
            {
                Subscribed(p);
                InAppBillingImplementation.GrantedProducts.Add(Constants.MONTHLY_SUBSCRIPTION_ID);
            }))
            {
                // The startup check finds the monthly plan and reports it as restored.
                Assert.True(phone.Run(() => Xamarin.Forms.Forms.Alerts.Any(a => a.Contains("restored"))));
                phone.Wait(300);
                Assert.True(phone.SavedFlag("HAS_SUBSCRIPTION"));
                Assert.True(AllPurchased(phone, true));
            }
        }

        [Fact]
        public void SubscriptionRecheckRelocksWhenNoPurchaseIsFound()
        {
            using (var phone = new Phone(Subscribed))
            {
                // With no granted product, startup clears the saved flag and relocks every item.
                Assert.True(phone.Run(() => !phone.SavedFlag("HAS_SUBSCRIPTION")));
                Assert.True(AllPurchased(phone, false));
                // Relocking keeps the content itself: story titles and scene remote data stay
                // saved.
                Assert.Equal("Ocean Dream", (string)phone.Saved("MY_STORY")[0]["Title"]);
                Assert.NotNull(phone.Saved("MY_SLIDER_CONTENT")[1]["RemoteData"]);
            }
        }
    }
}
