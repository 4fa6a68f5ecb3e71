/*
 * Builds a full-screen player for one item: a background image behind a column holding back and
 * share buttons, the description, a seek slider, elapsed and remaining time labels, and volume,
 * rewind, play/pause, forward and stop buttons. The constructor creates the player, loads the
 * item's file, sizes the slider in seconds, starts playback and starts a background loop that
 * copies the player position to the slider and labels about every 900 ms. That loop runs while the
 * static IsSliderRunning flag is true. Pause, stop, end of playback and the back button clear the
 * flag; resume sets it and starts a new loop. Several handlers find buttons by child index, so the
 * order in which children are added must not change.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Plugin.SimpleAudioPlayer;
using RelaxMeDude2.Interfaces;
using RelaxMeDude2.Models;
using Xamarin.Forms;

namespace RelaxMeDude2.Views
{
    public class PlayView : Grid, IPageStates
    {
        /// <summary>
        /// Created and loaded in the constructor; only the back button disposes it.
        /// </summary>
        private ISimpleAudioPlayer Mplayer;
        /// <summary>
        /// Static, so the flag is shared by every PlayView instance. Setting it in one view also
        /// affects a loop started by another.
        /// </summary>
        private static bool IsSliderRunning = true;
        /// <summary>
        /// The player volume read right after the first Play. The volume toggle restores it after
        /// muting.
        /// </summary>
        private double Myvol;
        private Slider progressBar;
        private StackLayout timeView;
        private HomePage home;
        /// <summary>
        /// Path of the audio file, passed to File.OpenRead.
        /// </summary>
        private string Muri;
        public PlayView(ItemModel model, HomePage homePage)
        {
            home = homePage;
            Muri = model.Uri;
            // The view starts pushed down by the full height of the home page.
            TranslationY = homePage.Height;
            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                Source = "background.jpg"
            };
            var mainLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, homePage.MainMenu.Height - 10)
            };
            var actionContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new ImageButton()
                    {
                        Source = "back",
                        Command = new Command(() =>
                        {
                            if (Mplayer.IsPlaying)
                            {
                                Mplayer.Stop();
                            }

                            // The player is unusable after this; the view is dropped right after,
                            // so the slider loop ends first and no handler touches Mplayer again.
                            IsSliderRunning = false;
                            Mplayer.Dispose();
                            // The new page is appended first, then made current and started, and
                            // only then is the first child of MainContainer removed.
                            var myStories=new MyStories(homePage);
                            homePage.MainContainer.Children.Add(myStories);
                            homePage.CurrentPage = myStories;
                            homePage.CurrentPage?.Onstart();

                            homePage.MainContainer.Children.RemoveAt(0);
                        }),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        BackgroundColor = Color.Transparent,
                        Margin = new Thickness(10, 10, 0, 0)
                    },
                    new ImageButton()
                    {
                        Margin = new Thickness(0, 10, 10, 0),
                        Source = "Ashare.png",
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.End,
                        Command=new Command(()=>
                        {
                            // Delegates sharing of a fixed promotional text to the home page's
                            // service.
                            homePage.MyService.ShareText(
                                "Are You Struggling with #Insomnia, #Anxiety, #Stress & #Sleep Disorder? #Relaxing #Sounds for Sleeping is Best App for You. Download Now for Free Google Play Store https://store.example/android & Apple App Store https://store.example/ios");
                        })
                    }
                }
            };
            mainLayout.Children.Add(actionContainer);
            var descriptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                LineHeight = 20,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(0, 0, 20, 0),
                Text = "title here"
            };

            var desclabel = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20, 0),
                Text = model.Description
            };
            // Only desclabel is added here. The resulting mainLayout indexes are 0 actions, 1
            // description, 2 slider, 3 time labels and 4 playback controls.
            mainLayout.Children.Add(desclabel);
            //progressBar

            progressBar = new Slider()
            {
                ThumbColor = Color.White,
                MaximumTrackColor = Color.Gray,
                Margin = new Thickness(10,0,10,0),
                HorizontalOptions = LayoutOptions.Fill
            };
            progressBar.ValueChanged += ProgressBar_ValueChanged;
            mainLayout.Children.Add(progressBar);

            // Child 0 shows elapsed time and child 1 shows remaining time, both formatted as
            // mm:ss.
            timeView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin= new Thickness(10, 0, 10, 0),

                Children =
                {
                    new Label
                    {
                        TextColor = Color.White,
                        Margin= new Thickness(10, 0, 0, 0),
                        Text="00:00",
                        HorizontalOptions=LayoutOptions.StartAndExpand
                    },
                    new Label
                    {
                        TextColor = Color.White,
                        Margin= new Thickness(0, 0, 10, 0),
                        Text="00:00",
                        HorizontalOptions=LayoutOptions.End
                    }
                }
            };
           
            mainLayout.Children.Add(timeView);
            
            var actionsControl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(10, 0, 10, 20),
                
                Children =
                {
                    new ImageButton
                    {
                        Command = new Command(() =>
                        {
                            // Children[1] is mainLayout, because the image was added first. Its
                            // child 4 is this control row, and child 0 of that row is this button.
                            // Muting sets the volume to 0. Any other volume, including 0, is
                            // replaced by Myvol.
                            if (Mplayer.Volume == Myvol)
                            {
                                Mplayer.Volume = 0.0;
                                (((Children[1] as StackLayout).Children[4] as StackLayout).Children[0]
                                        as ImageButton).Source = "voldown.png";
                            }
                            else
                            {
                                Mplayer.Volume = Myvol;
                                (((Children[1] as StackLayout).Children[4] as StackLayout).Children[0]
                                        as ImageButton).Source = "volup.png";
                            }
                        }),
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Source="volup.png"
                    },
                    new ImageButton
                    {
                        Command = new Command(() =>
                        {
                            // While paused the slider loop is not running, so the slider is moved
                            // by hand. The 15-unit jump exceeds the 3-unit threshold in
                            // ProgressBar_ValueChanged, which also seeks; the explicit Seek below
                            // then seeks to 15 s before the position read first.
                            var position = Mplayer.CurrentPosition;
                            if (!Mplayer.IsPlaying)
                            {
                                progressBar.Value -= 15;
                            }
                            // Slider would clamp a by-hand value below 0 to 0. From a paused
                            // position of 2, the slider moves only 2 units, so no extra seek comes
                            // from the handler.
                            Mplayer.Seek(position-15);
                        }),
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Center,
                        Source="prev",
                        Margin= new Thickness(0, 0, 10, 0)
                    },
                    new ImageButton
                    {
                        CommandParameter=mainLayout,
                        Command = new Command(x =>{
                            // The command parameter is mainLayout. Its child 4 is this control
                            // row, and child 2 of that row is this play/pause button.
                            var playBtn = ((x as StackLayout).Children[4] as StackLayout).Children[2]
                                    as ImageButton;
                            if (Mplayer.IsPlaying)
                            {
                                Mplayer.Pause();
                                IsSliderRunning = false;
                                playBtn.Source="play.png";
                            }
                            else
                            {
                                Mplayer.Play();
                                IsSliderRunning = true;
                                // Each resume starts a fresh loop, because the previous loop exits
                                // once it sees the flag cleared.
                                StartSlider();
                                playBtn.Source="pause.png";
                            }
                        }),
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Center,
                        Source="pause.png"
                    },
                    new ImageButton
                    {
                        Command = new Command(() =>
                        {
                            var position = Mplayer.CurrentPosition;
                            if (!Mplayer.IsPlaying)
                            {
                                // With the slider maximum set to the duration, Slider keeps Value
                                // inside 0 to Maximum. Near the end, the by-hand jump can be
                                // smaller than 15.
                                progressBar.Value += 15;
                            }
                            Mplayer.Seek(position+15);
                        }),
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Center,
                        Source="next",
                        Margin= new Thickness(10, 0, 0, 0)
                    },
                    new ImageButton
                    {
                        CommandParameter = mainLayout,
                        Command = new Command(x =>{
                            // Clearing the flag first lets the loop exit on its next check instead
                            // of overwriting the reset labels. Setting Value to 0 from a position
                            // above 3 also triggers a seek to 0 through ProgressBar_ValueChanged.
                            if (Mplayer != null)
                            {
                                IsSliderRunning = false;
                                Mplayer.Stop();
                                progressBar.Value = 0;
                                var t = TimeSpan.FromSeconds(Mplayer.Duration);
                                (timeView.Children[0] as Label).Text = "00:00";
                                (timeView.Children[1] as Label).Text = string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);

                                (((x as StackLayout).Children[4] as StackLayout).Children[2]
                                        as ImageButton).Source = "play.png";

                            }
                        }),
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Source="stop.png"
                    }
                }

            };
            mainLayout.Children.Add(actionsControl);
            Children.Add(image);
            Children.Add(mainLayout);
            // Order matters here. PlaybackEnded is subscribed before playback starts, and Maximum
            // is taken from Duration after Load so the slider range is in seconds.
            Mplayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            Mplayer.PlaybackEnded+= Mplayer_PlaybackEnded;
            Mplayer.Load(File.OpenRead(Muri));
            progressBar.Maximum = Mplayer.Duration;
            Mplayer.Play();
            // The volume is read after Play, and the mute toggle compares against this value.
            Myvol = Mplayer.Volume;
            IsSliderRunning = true;
            StartSlider();
        }

        /// <summary>
        /// Ends the update loop and shows the play icon, so the next press of the play/pause button
        /// calls Play again.
        /// </summary>
        private void Mplayer_PlaybackEnded(object sender, EventArgs e)
        {
            IsSliderRunning = false;
            (((Children[1] as StackLayout).Children[4] as StackLayout).Children[2]
                    as ImageButton).Source = "play.png";
        }

        /// <summary>
        /// Casting to int compares whole seconds. A loop tick from 10.9 to 11.8 gives 11 - 10 = 1,
        /// so no seek happens. A drag from 10 to 40 gives 30, so the player seeks to 40. The loop's
        /// own updates therefore seek only after a jump larger than 3 seconds.
        /// </summary>
        private void ProgressBar_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (Math.Abs((int) e.NewValue - (int) e.OldValue) > 3)
            {
                Mplayer.Seek(e.NewValue);
            }
        }

        private void StartSlider()
        {
            // The task is not awaited. The lambda runs until the flag is seen false, which can
            // take up to one 900 ms delay after it is cleared.
            Task.Factory.StartNew(async () =>
            {
                // Duration is read once per loop, and the remaining time is computed from this
                // value.
                var duration = Mplayer.Duration;
                while (IsSliderRunning)
                {
                    // The slider and labels are changed on the main thread. Each pass posts one
                    // update and then waits.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var position = Mplayer.CurrentPosition;
                        progressBar.Value = position;
                        var current = TimeSpan.FromSeconds(position);
                        // TimeSpan.Minutes and Seconds are components. For 125 s elapsed of 300 s,
                        // the labels read 02:05 and 02:55.
                        var remaining = TimeSpan.FromSeconds(duration - position);
                        (timeView.Children[0] as Label).Text = string.Format("{0:00}:{1:00}", current.Minutes, current.Seconds);
                        (timeView.Children[1] as Label).Text = string.Format("{0:00}:{1:00}", remaining.Minutes, remaining.Seconds);
                    });
                    await Task.Delay(900);
                }
            });
        }
        
        /// <summary>
        /// Nothing to do here, because the constructor already starts playback.
        /// </summary>
        public void Onstart()
        {
        }

        /// <summary>
        /// Pauses instead of stopping so playback can resume from the same position; the slider
        /// loop keeps running because IsSliderRunning is untouched.
        /// </summary>
        public void OnClose()
        {
            // The home page flag is cleared even when nothing is playing; the icon change and the
            // pause apply only while audio plays.
            home.IsPlayPageOnScreen = false;
            if (Mplayer.IsPlaying)
            {
                (((Children[1] as StackLayout).Children[4] as StackLayout).Children[2]
                        as ImageButton).Source = "play.png";
                Mplayer.Pause();
            }
        }
    }
}
