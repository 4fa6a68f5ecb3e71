/*
 * Runs a breathing exercise: a background loop turns a dot half a degree per step and shrinks,
 * holds or grows the grid while the label steps through Breathe In, Hold and Out. The play button,
 * Onstart and OnClose start and stop that loop through static flags. The angle, scale, phase and
 * flags are static, so all Breathe instances share one animation state, and a paused loop resumes
 * mid-cycle.
 */
using RelaxMeDude2.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RelaxMeDude2.Views
{
    public class Breathe : StackLayout, IPageStates
    {
        /// <summary>
        /// Phase 1 shrinks the grid, phase 2 holds it and phase 3 grows it.
        /// </summary>
        static double deg = 0;
        static double scal = 1;
        static int ChangeCycle = 1;
        private Image dot;
        /// <summary>
        /// Both flags are set together; the loop checks only ConRotation, while the click handler
        /// needs both to be true before it pauses.
        /// </summary>
        private static bool ConRotation;
        private static bool ConRotation1;
        /// <summary>
        /// Counts the loops started; a loop ends when a newer one starts.
        /// </summary>
        private static int Loops;
        private Label Mtext;
        private ImageButton PlayButton;
        private Grid Mgrid;

        public Breathe(HomePage homePage)
        {
            var height = homePage.Height;
            dot = new Image { Source = "bdot.png" };
            Mtext = new Label { FontAttributes = FontAttributes.Bold, Text = "Breathe In", TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            PlayButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                Source = "pause.png"
            };
            PlayButton.Clicked += PlayButton_Clicked;
            Mgrid = new Grid
            {
                Children = {
                new Image{Aspect = Aspect.AspectFit,Source="breatheimg.png",HorizontalOptions = LayoutOptions.CenterAndExpand,VerticalOptions = LayoutOptions.CenterAndExpand},
                dot,
                Mtext }
            };
            // Bottom padding reserves room equal to MainMenu's height plus 10 below the play
            // button.
            this.Padding = new Thickness(0, 0, 0, homePage.MainMenu.Height + 10);
            this.VerticalOptions = LayoutOptions.Start;
            this.Children.Add(new Label
            {
                Margin = new Thickness(0, 10, 0, 10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "Breathe"
            });
            this.Children.Add(Mgrid);
            this.Children.Add(PlayButton);
        }

        /// <summary>
        /// If the loop is running, clearing the flags makes it exit on its next pass and shows
        /// play.png; otherwise a new loop starts and pause.png is shown.
        /// </summary>
        private async void PlayButton_Clicked(object sender, EventArgs e)
        {
            if (ConRotation && ConRotation1)
            {
                ConRotation = ConRotation1 = false;
                (sender as ImageButton).Source = "play.png";
            }
            else
            {
                await SlideStart();
                (sender as ImageButton).Source = "pause.png";
            }
        }

        /// <summary>
        /// Only the flags are cleared, so a later Onstart continues from the same angle and scale.
        /// </summary>
        public void OnClose()
        {
            ConRotation1 = ConRotation = false;
            PlayButton.Source = "play.png";
        }

        public async void Onstart()
        {
            await SlideStart();
        }

        private async Task SlideStart()
        {
            ConRotation1 = ConRotation = true;
            // The new loop keeps its own number, so any older loop sees loop != Loops and exits,
            // which leaves one animation running.
            var loop = ++Loops;
            // StartNew with an async lambda returns a Task wrapping the inner task, and awaiting
            // it resumes at the lambda's first await rather than at the loop's end.
            await Task.Factory.StartNew(async () =>
            {
                while (ConRotation && loop == Loops)
                {
                    // Views are changed on the main thread, as the label is below.
                    var rotation = deg;
                    Device.BeginInvokeOnMainThread(() => dot.Rotation = rotation);
                    deg += 0.5;
                    if (ChangeCycle == 1)
                    {
                        scal -= 0.0008;
                    }
                    if (ChangeCycle == 3)
                    {
                        scal += 0.0008;
                    }
                    // Copying to a local means each queued UI update applies this step's value,
                    // not what the shared field holds when the update runs.
                    var scale = scal;
                    Device.BeginInvokeOnMainThread(() => Mgrid.Scale = scale);
                    // Steps of 0.5 are exact in binary floating point, so deg lands exactly on
                    // 140, 220 and 360. From 0 to 140 takes 280 steps, shrinking scale by 0.224
                    // (from 1 to 0.776); from 220 to 360 it grows back.
                    if (deg == 360)
                    {
                        deg = 0;
                        ChangeCycle = 1;
                        Device.BeginInvokeOnMainThread(delegate ()
                        {
                            Mtext.Text = "Breathe In";
                        });
                    }
                    if (deg == 140)
                    {
                        ChangeCycle = 2;
                        Device.BeginInvokeOnMainThread(delegate ()
                        {
                            Mtext.Text = "Breathe Hold";
                        });
                    }
                    if (deg == 220)
                    {
                        ChangeCycle = 3;
                        Device.BeginInvokeOnMainThread(delegate ()
                        {
                            Mtext.Text = "Breathe Out";
                        });
                    }
                    // With at least 20 ms per step, a full turn of 720 steps takes at least about
                    // 14.4 seconds.
                    await Task.Delay(20);
                }
            });
        }
    }
}
