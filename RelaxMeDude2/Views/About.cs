/*
 * Builds a page that shows either an about text or a feedback text as white labels in a scrolling
 * stack over a background image, with the constructor's flag choosing which.
 */
namespace RelaxMeDude2.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    /// <summary>
    /// Preserve with AllMembers keeps the constructor and members from being stripped by the
    /// Xamarin linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class About : ContentPage
    {
        /// <summary>
        /// When IsAbout is true, the heading reads About and the body shows the about text; when it
        /// is false, both switch to the feedback versions.
        /// </summary>
        public About(bool IsAbout)
        {
            var about = "We have specially designed this app for people who are struggle with insomnia, make sure you’re aware of these easy fixes. And if you’re trying to sleep in a loud environment, white noise might help you nod off more easily. A mixture of all sound frequencies at once, at the same level of intensity, white noise does a good job of masking other noises that can disrupt your sleep. Like a whirring fan or the hum of an air conditioner, white noise provides an even, steady stream of sound. In a study published in the journal Sleep Medicine, researchers at Brown University Medical School reported patients in a hospital intensive care unit awakened less frequently during the night with white noise present, because it decreased the difference between background noise and the “peak” noises that punctuated the hospital’s noise environment.";
            var feedback = "We are looking forward for your feedback to improve this app. If you have any suggestion feel free to contact us. Or if you want us to add any specialy sound or story let us know. You can contact us feedback@relaxapp.example";
            this.BackgroundImageSource = "backgound.jpg";
            // The ScrollView wraps the stack so the long body text can scroll instead of being cut
            // off on short screens.
            this.Content = new ScrollView {
                Content = new StackLayout { Padding = 10, Children = { new Label { Margin = new Thickness(0, 0, 20, 0), HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, Text = IsAbout ? "About" : "FeedBack", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), TextColor = Color.White }, new Label { TextColor = Color.White, Text = IsAbout ? about : feedback, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) } } }
            };
        }
    }
}
