/*
 * Tests the stories page from tab "1". `Button` and `TapTile` pick the i-th image button and the
 * i-th tile grid in document order, and `Download` clicks the button and then waits until the
 * saved MY_STORY entry is marked downloaded. Other test classes reuse these helpers. Downloads run
 * one at a time: a second click queues its story, and clicking the cross icon cancels a queued or
 * running download.
 */
using System.IO;
using System.Linq;
using RelaxMeDude2.Views;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class StoriesTests
    {
        /// <summary>
        /// The download button of story i on the Stories page.
        /// </summary>
        public static ImageButton Button(Phone phone, int i) => Phone.All<ImageButton>(phone.Home.Mstory).ElementAt(i);

        public static void TapTile(Phone phone, int i)
        {
            var tile = Phone.All<Grid>(phone.Home.Mstory).ElementAt(i);
            ((TapGestureRecognizer)tile.GestureRecognizers[0]).SendTapped(tile);
        }

        /// <summary>
        /// Downloads story i and waits until the app has saved it as downloaded.
        /// </summary>
        public static void Download(Phone phone, int i)
        {
            Button(phone, i).SendClicked();
            // Polls the saved list instead of the screen, so the wait ends only after the app has
            // stored the result.
            Assert.True(phone.Run(() => (bool)phone.Saved("MY_STORY")[i]["IsDownloaded"]));
        }

        [Fact]
        public void StoryDownloadsWithProgressAndLockedOneOpensPremium()
        {
            using (var phone = new Phone())
            {
                phone.Tab("1");
                var bar = Phone.All<ProgressBar>(phone.Home.Mstory).ElementAt(2);
                Download(phone, 2);
                Assert.False(bar.IsVisible);
                // Story 2 is downloaded but not bought, so its button shows the lock icon and
                // tapping it opens the premium page.
                Assert.True(Phone.Shows(Button(phone, 2), "slock.png"));
                Assert.True(File.Exists((string)phone.Saved("MY_STORY")[2]["Uri"]));
                TapTile(phone, 2);
                Assert.True(phone.Run(() => phone.Top is Premuim));
            }
        }

        [Fact]
        public void QueuedAndRunningDownloadsCancel()
        {
            // 20000 bytes per second keeps story 0 running for the waits below.
            using (var phone = new Phone(bytesPerSecond: 20000))
            {
                phone.Tab("1");
                Button(phone, 0).SendClicked();
                Button(phone, 1).SendClicked();
                // Story 1 is queued behind story 0 and already shows the cancel cross.
                Assert.True(Phone.Shows(Button(phone, 1), "cross.png"));
                Button(phone, 1).SendClicked();
                // Cancelling the queued story restores its download icon at once.
                Assert.True(Phone.Shows(Button(phone, 1), "download.png"));
                phone.Wait(500);
                Assert.True(Phone.Shows(Button(phone, 0), "cross.png"));
                Button(phone, 0).SendClicked();
                // Cancelling the running story resets its icon, and after the wait story 1 has
                // still not started.
                Assert.True(phone.Run(() => Phone.Shows(Button(phone, 0), "download.png")));
                phone.Wait(500);
                Assert.True(Phone.Shows(Button(phone, 1), "download.png"));
                Download(phone, 1);
                // Story 1 then downloads alone, and the cancelled story 0 stays not downloaded.
                Assert.False((bool)phone.Saved("MY_STORY")[0]["IsDownloaded"]);
            }
        }
    }
}
