using RelaxMeDude2.Views;
using Xamarin.Forms;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class BreatheTests
    {
        [Fact]
        public void GuideRunsThroughInHoldOutAndPausesAndResumes()
        {
            using (var phone = new Phone())
            {
                phone.Tab("3");
                var breathe = Assert.IsType<Breathe>(phone.Home.MainContainer.Children[0]);
                var text = Phone.Find<Label>(breathe, l => l.Text.StartsWith("Breathe "));
                var dot = Phone.Find<Image>(breathe, i => (i.Source as FileImageSource)?.File == "bdot.png");
                var button = Phone.Find<ImageButton>(breathe);
                var offMainThread = false;
                // Device.IsInvokeRequired is true off the main looper's thread, so any dot change
                // made from a timer thread sets this flag.
                dot.PropertyChanged += (s, e) => offMainThread |= Device.IsInvokeRequired;
                Assert.True(phone.Run(() => text.Text == "Breathe Hold", 15000));
                Assert.True(phone.Run(() => text.Text == "Breathe Out", 15000));
                button.SendClicked();
                Assert.True(Phone.Shows(button, "play.png"));
                phone.Wait(100);
                var stopped = dot.Rotation;
                phone.Wait(200);
                Assert.Equal(stopped, dot.Rotation);
                button.SendClicked();
                Assert.True(phone.Run(() => Phone.Shows(button, "pause.png") && dot.Rotation != stopped));
                Assert.False(offMainThread);
                phone.Tab("0");
            }
        }
    }
}
