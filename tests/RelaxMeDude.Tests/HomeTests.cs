/*
 * Drives the Home page's scene carousel on a simulated phone. The helpers dig the main page, its
 * last carousel and that carousel's button and progress bar out of the visual tree. Tests set the
 * carousel position, click buttons and then poll with `phone.Run` until the player, the saved
 * `MY_SLIDER_CONTENT` list or the controls reach the expected state. The `bytesPerSecond` argument
 * slows downloads so the tests can act while a transfer is still running.
 */
using System.IO;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using RelaxMeDude2.Views;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class HomeTests
    {
        static MainPage Main(Phone phone) => Phone.Find<MainPage>(phone.Home);
        /// <summary>
        /// Takes the last carousel under the main page; a later assertion checks that exactly one
        /// is left after a reload.
        /// </summary>
        static CarouselViewControl Carousel(Phone phone) => Phone.All<CarouselViewControl>(Main(phone)).Last();
        static Button SceneButton(Phone phone) => Phone.Find<Button>(Carousel(phone));
        static ProgressBar SceneProgress(Phone phone) => Phone.Find<ProgressBar>(Carousel(phone));

        [Fact]
        public void PlayButtonPausesAndResumesSceneSound()
        {
            using (var phone = new Phone())
            {
                // Startup begins playing the scene sound, so each test first waits for that.
                Assert.True(phone.Run(() => phone.Player?.IsPlaying == true));
                Main(phone).ButtonPlayer.SendClicked();
                Assert.True(phone.Run(() => phone.Player.State == Android.Media.MediaPlayerState.Paused));
                // Pausing from the play button also clears the app-wide playing flag.
                Assert.False(App.IsPlaying);
                Main(phone).ButtonPlayer.SendClicked();
                Assert.True(phone.Run(() => phone.Player.IsPlaying));
            }
        }

        [Fact]
        public void SwipeToPurchasedSceneSwitchesSoundAndLockedScenePauses()
        {
            // Marks only scenes whose Cindex is below 2 as purchased, so scene 1 is playable and
            // scene 2 is locked.
            using (var phone = new Phone(p => Phone.Edit(p, "MY_SLIDER_CONTENT", s => s["IsItemPurchased"] = (int)s["Cindex"] < 2)))
            {
                Assert.True(phone.Run(() => phone.Player?.IsPlaying == true));
                Carousel(phone).Position = 1;
                Assert.True(phone.Run(() => phone.Player.DataSource == "relax1.mp3" && phone.Player.IsPlaying));
                Carousel(phone).Position = 2;
                // On a locked scene the sound pauses, the main play button hides and the scene's
                // own button appears instead.
                Assert.True(phone.Run(() => phone.Player.State == Android.Media.MediaPlayerState.Paused));
                Assert.False(Main(phone).ButtonPlayer.IsVisible);
                Assert.True(SceneButton(phone).IsVisible);
            }
        }

        [Fact]
        public void LockedSceneDownloadsItsFilesThenBuyOpensPremium()
        {
            using (var phone = new Phone())
            {
                Carousel(phone).Position = 1;
                var progress = SceneProgress(phone);
                // Scene 1 starts out locked and not downloaded, so its button offers "Download".
                Assert.Equal("Download", SceneButton(phone).Text);
                SceneButton(phone).SendClicked();
                Assert.True(phone.Run(() => (bool)phone.Saved("MY_SLIDER_CONTENT")[1]["Isdownloaded"]));
                Assert.True(phone.Run(() => progress.Progress == 1.0));
                var docs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                // A finished scene download leaves two images and one sound in the documents
                // folder.
                Assert.True(new[] { "relax_1_placeholder.jpg", "relax_1.jpg", "relax1.mp3" }.All(f => File.Exists(Path.Combine(docs, f))));
                Carousel(phone).Position = 1;
                // Once downloaded but not bought, the same button offers "Buy", and clicking it
                // opens the premium page.
                Assert.Equal("Buy", SceneButton(phone).Text);
                Assert.Single(Phone.All<CarouselViewControl>(Main(phone)));
                SceneButton(phone).SendClicked();
                Assert.True(phone.Run(() => phone.Top is Premuim));
            }
        }

        [Fact]
        public void SceneDownloadGoesOnAfterLeavingHome()
        {
            // At 1000 bytes per second the download is still running when the test leaves Home,
            // proving it is not tied to the page.
            using (var phone = new Phone(bytesPerSecond: 1000))
            {
                Carousel(phone).Position = 1;
                SceneButton(phone).SendClicked();
                phone.Tab("1");
                Assert.True(phone.Run(() => (bool)phone.Saved("MY_SLIDER_CONTENT")[1]["Isdownloaded"]));
                phone.Wait(300);
                // Finishing the download while away from Home must not restart the paused scene
                // sound.
                Assert.Equal(Android.Media.MediaPlayerState.Paused, phone.Player.State);
                phone.Tab("0");
                Carousel(phone).Position = 1;
                Assert.Equal("Buy", SceneButton(phone).Text);
            }
        }

        [Fact]
        public void SecondSceneDownloadIsRefusedWhileOneRuns()
        {
            // At 100 bytes per second the first download is sure to be running when the second
            // click comes.
            using (var phone = new Phone(bytesPerSecond: 100))
            {
                Carousel(phone).Position = 1;
                SceneButton(phone).SendClicked();
                Carousel(phone).Position = 2;
                SceneButton(phone).SendClicked();
                Assert.True(phone.Run(() => Xamarin.Forms.Forms.Alerts.Any(a => a.Contains("already started"))));
                Assert.True(SceneButton(phone).IsVisible);
            }
        }

        [Fact]
        public void FailedSceneDownloadBringsTheButtonBack()
        {
            // Appending ".missing" to the first remote file's Uri makes that fetch fail for each
            // scene.
            using (var phone = new Phone(p => Phone.Edit(p, "MY_SLIDER_CONTENT", s => s["RemoteData"][0]["Uri"] = s["RemoteData"][0]["Uri"] + ".missing")))
            {
                Carousel(phone).Position = 1;
                SceneButton(phone).SendClicked();
                // The button hides as soon as the download starts; after the failure it returns,
                // the progress bar hides and the scene stays not downloaded.
                Assert.False(SceneButton(phone).IsVisible);
                Assert.True(phone.Run(() => SceneButton(phone).IsVisible && !SceneProgress(phone).IsVisible));
                Assert.False((bool)phone.Saved("MY_SLIDER_CONTENT")[1]["Isdownloaded"]);
            }
        }
    }
}
