/*
 * Runs the home screen of a sound player: a grid holding a carousel of scenes, a title label and a
 * play/pause button, with all playback driven through IService music actions. Onstart deserializes
 * the scene list from the application properties and builds the carousel. Choosing a purchased
 * scene switches the track through ChangeMusic, while choosing an unpurchased one pauses playback.
 * The purchase button of an undownloaded scene fetches its three RemoteData files one after
 * another through FileDownloader, which reports back to this page through IFileDownloader; the
 * last callback saves the updated list and rebuilds the carousel. OnClose unhooks and empties the
 * carousel, then either keeps sound playing for a minimized app or pauses it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using RelaxMeDude;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using RelaxMeDude2.Interfaces;
using RelaxMeDude2.Models;
using RelaxMeDude2.Services;
using Xamarin.Forms;
using ScrolledEventArgs = CarouselView.FormsPlugin.Abstractions.ScrolledEventArgs;

namespace RelaxMeDude2.Views
{
    /// <summary>
    /// Implements IFileDownloader so that a FileDownloader created with this page reports progress
    /// and completion back to File_DownloadProgress_Changed and File_Download_Completed.
    /// </summary>
    class MainPage : Grid, IPageStates, IFileDownloader
    {
        public ImageButton ButtonPlayer;
        bool IsAnimating = false;
        private HomePage MhomePage;
        private Grid Mcontent;
        private Image BackImage;
        private CarouselViewControl Carousel;
        private IService service;
        /// <summary>
        /// Static, so it outlives a page instance: once the first ChangeMusic has sent the init
        /// action, every later track change uses the update actions, and every later Onstart
        /// resumes playback.
        /// </summary>
        public static bool IsInited = false;
        /// <summary>
        /// Created on the first purchase tap and reused for every later download.
        /// </summary>
        private FileDownloader downloader;
        /// <summary>
        /// RemoteDataIndex is -1 when no download is running; otherwise 0, 1 or 2, picking which
        /// RemoteData entry of the current item is being fetched.
        /// </summary>
        private int PlayingIndex, RemoteDataIndex = -1;
        /// <summary>
        /// Scene list read from the saved JSON. It is indexed both by carousel position and by each
        /// item's Cindex, so the two must agree.
        /// </summary>
        private List<SliderModel> MsliderModel;
        /// <summary>
        /// Controls of the cell whose download is running. They are captured when the download
        /// starts, so the download callbacks update that cell and not whichever cell is visible.
        /// </summary>
        ProgressBar CurrentProgressBar;
        Button CurrentPurchasebutton;
        /// <summary>
        /// The item whose RemoteData entries are being fetched; File_Download_Completed reads its
        /// file names and its Cindex.
        /// </summary>
        SliderModel CurrentDownloadingItem;
        bool IsDownloadCancel = false;
        /// <summary>
        /// Children are added in a fixed order: content grid at 0, title label at 1 and player
        /// button at 2. Tapg_Tapped relies on this order when it moves Children[1] and Children[2].
        /// The carousel itself is only added later, by Onstart.
        /// </summary>
        public MainPage(HomePage homePage)
        {
            MhomePage = homePage;
            service = DependencyService.Get<IService>();

            // The icon names the action a tap performs, so pause is shown while sound plays.
            ButtonPlayer = new ImageButton()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 100),
                Source = "pause.png"
            };
            ButtonPlayer.Clicked += ButtonPlayer_Clicked;
            BackImage = new Image()
            {
                Aspect = Aspect.Fill,
                Source = "relax_0.jpg"
            };

            Mcontent = new Grid();

            Children.Add(Mcontent);
            Children.Add(new Label()
            {
                Margin = new Thickness(0, 10, 0, 10),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "Relaxer"
            });
            Children.Add(ButtonPlayer);

        }

        private void MySlider_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            ButtonPlayer.IsVisible = MsliderModel[e.NewValue].IsItemPurchased;
            ChangeMusic(e.NewValue);
        }

        /// <summary>
        /// Toggles on App.IsPlaying. A pause or play action is sent with an empty file name, since
        /// only the state changes, and the icon flips to the opposite action.
        /// </summary>
        private void ButtonPlayer_Clicked(object sender, EventArgs e)
        {
            ImageButton b = sender as ImageButton;
            if (App.IsPlaying)
            {
                service.MusicAction(ActionView.PauseFlage, "", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                b.Source = "play";
                App.IsPlaying = false;
            }
            else
            {
                service.MusicAction(ActionView.PlayFlage, "", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                App.IsPlaying = true;
                b.Source = "pause";
            }
        }

        /// <summary>
        /// A tap on a purchased scene image toggles a full-screen view. When the menu sits at
        /// TranslationY 0 it is shown, so the title slides up by its height plus 20, the player
        /// button slides up by the whole page height and the menu slides down by its height plus 2,
        /// all off screen. Otherwise all three return to offset 0.
        /// </summary>
        private void Tapg_Tapped()
        {
            if (IsAnimating == false)
            {
                IsAnimating = true;
                if (MhomePage.MainMenu.TranslationY == 0)
                {
                    Children[1].TranslateTo(0, -Children[1].Height - 20, 500, Easing.Linear);
                    Children[2].TranslateTo(0, -Height, 400, Easing.Linear);
                    MhomePage.MainMenu.TranslateTo(0, MhomePage.MainMenu.Height + 2, 400, Easing.Linear);
                }
                else
                {
                    Children[1].TranslateTo(0, 0, 600, Easing.Linear);
                    Children[2].TranslateTo(0, 0, 400, Easing.Linear);
                    MhomePage.MainMenu.TranslateTo(0, 0, 400, Easing.Linear);
                }
                IsAnimating = false;
            }
        }

        /// <summary>
        /// PlayingIndex holds the index of the track last sent to the service, so re-selecting the same scene
        /// does not restart its sound.
        /// </summary>
        private void ChangeMusic(int i)
        {
            if (i != PlayingIndex)
            {
                // Track files are named by position: index 3 sends relax3.mp3. Once inited, the
                // track is swapped, and it keeps playing only if sound was already on.
                if (IsInited)
                {
                    service.MusicAction(App.IsPlaying ? ActionView.UpdateAndPlayFlag : ActionView.UpdateFlag, "relax" + i + ".mp3", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                }
                else
                {

                    // The first track ever sent uses the init action, which also starts playback,
                    // so IsPlaying is set to true together with IsInited.
                    App.IsPlaying = IsInited = true;
                    service.MusicAction(ActionView.InitFlage, "relax" + i + ".mp3", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                }
                PlayingIndex = i;
                // App.currentStatus.Index carries the position to the next Onstart, which reopens
                // the carousel at that scene.
                App.currentStatus.Index = i;
            }
        }

        public async void Onstart()
        {
            await M_start_taskview();
        }

        /// <summary>
        /// Needs MY_SLIDER_CONTENT to be present in the application properties.
        /// File_Download_Completed also calls this method again to rebuild the carousel from the
        /// updated JSON.
        /// </summary>
        private Task M_start_taskview()
        {
            MsliderModel = JsonConvert.DeserializeObject<List<SliderModel>>(Application.Current.Properties["MY_SLIDER_CONTENT"].ToString());
            // While sound plays, PlayingIndex matches the restored position, so the first
            // PositionSelected does not restart the track. Otherwise -1 makes any position, 0
            // included, count as a change.
            PlayingIndex = App.IsPlaying ? App.currentStatus.Index : -1;

            Carousel = new CarouselViewControl()
            {
                ItemsSource = MsliderModel,
                Position = App.currentStatus.Index,
                ItemTemplate = new DataTemplate(() =>
                {
                    CachedImage BackImage = new CachedImage()
                    {
                        Source = "backgound.jpg"
                    };
                    BackImage.SetBinding(IsVisibleProperty, "IsItemPurchased", converter: new IsItemPurchasedValueConverter());
                    CachedImage MyCachedImage = new CachedImage()
                    {
                        Aspect = Aspect.Fill
                    };
                    MyCachedImage.SetBinding(IsVisibleProperty, "IsItemPurchased");
                    // Both image sources go through FromAbsolutePathConverter, so files saved
                    // under a local path by a download load from disk.
                    MyCachedImage.SetBinding(CachedImage.SourceProperty, "ImageUri", converter: new FromAbsolutePathConverter());
                    MyCachedImage.SetBinding(CachedImage.LoadingPlaceholderProperty, "ImageUriPlaceHolder", converter: new FromAbsolutePathConverter());
                    MyCachedImage.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            Tapg_Tapped();
                        })
                    });
                    ProgressBar ProgressBar = new ProgressBar()
                    {
                        BackgroundColor = Color.Transparent,
                        IsVisible = false,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Margin = new Thickness(10, 0, 10, App.ScreenHeight / 12),
                        ProgressColor = Color.Green
                    };
                    Button Purchasebutton = new Button()
                    {
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        HorizontalOptions = LayoutOptions.Fill,
                        BorderColor = Color.White,
                        BackgroundColor = Color.FromHex("#802a2b2d"),
                        BorderWidth = 1,
                        CornerRadius = 8,
                        Margin = new Thickness(10, 0, 10, App.ScreenHeight / 12),
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        TextColor = Color.White,
                        ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 10)
                    };
                    Purchasebutton.SetBinding(IsVisibleProperty, "IsItemPurchased", converter: new IsItemPurchasedValueConverter());
                    Purchasebutton.SetBinding(Button.TextProperty, "LabelText");
                    Purchasebutton.SetBinding(Button.ImageSourceProperty, "LabelImage");
                    // Binding to the dot path hands the whole SliderModel to the command as its
                    // parameter.
                    Purchasebutton.SetBinding(Button.CommandParameterProperty, ".");
                    Purchasebutton.Command = new Command((s) =>
                    {
                        // A RemoteDataIndex of 0 or above means another item's files are still
                        // coming, so only one download runs at a time.
                        if (RemoteDataIndex >= 0)
                        {
                            MhomePage.DisplayAlert("Alert", "One of file downloading already started, try after that", "Ok");
                        }
                        else
                        {
                            CurrentDownloadingItem = s as SliderModel;
                            if (CurrentDownloadingItem.Isdownloaded == false)
                            {
                                Purchasebutton.IsVisible = false;
                                ProgressBar.IsVisible = true;
                                CurrentProgressBar = ProgressBar;
                                CurrentPurchasebutton = Purchasebutton;
                                if (downloader == null)
                                {
                                    downloader = new FileDownloader(this);
                                }
                                // Moves the index from -1 to 0, which selects the first RemoteData
                                // entry and marks a download as running; File_Download_Completed
                                // then fetches entries 1 and 2 in turn.
                                RemoteDataIndex++;
                                // The first fetch starts on a worker task. The file is written to
                                // the MyDocuments folder under the entry's Name.
                                Task.Factory.StartNew(() =>
                                {
                                    downloader.DownloadFileFromURLToPath(CurrentDownloadingItem.RemoteData[RemoteDataIndex].Uri, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + CurrentDownloadingItem.RemoteData[RemoteDataIndex].Name);
                                });
                            }
                            else
                            {
                                // An item whose files are already downloaded opens the Premuim
                                // page instead.
                                Navigation.PushModalAsync(new Premuim());
                            }

                        }
                    });
                    Grid cell = new Grid();
                    cell.Children.Add(MyCachedImage);
                    cell.Children.Add(BackImage);
                    cell.Children.Add(ProgressBar);
                    cell.Children.Add(Purchasebutton);
                    return cell;
                })
            };

            Carousel.PositionSelected += Carousel_PositionSelected;
            Carousel.Scrolled += Carousel_Scrolled;
            Mcontent.Children.Add(Carousel);

            // Playback resumes when the player was inited earlier, or when the page returns from a
            // modal page, which IsNavigatingPage marks.
            if (IsInited || MhomePage.IsNavigatingPage)
            {
                App.IsPlaying = true;
                ButtonPlayer.Source = "pause";
                service.MusicAction(ActionView.PlayFlage, "", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
            }

            MhomePage.IsHomeActive = true;
            return Task.FromResult(0);
        }

        private void Carousel_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Hides the player button as soon as a left scroll starts; Carousel_PositionSelected
            // shows it again if the new scene is purchased.
            if (e.Direction == ScrollDirection.Left)
            {
                ButtonPlayer.IsVisible = false;
            }
        }

        /// <summary>
        /// For a purchased scene the track is switched and playback forced on. On the very first
        /// selection, ChangeMusic sends the init action and sets IsPlaying, so the extra play below
        /// is skipped. Later, with sound paused, ChangeMusic only updates the track and the play
        /// action follows. An unpurchased scene pauses any sound that is playing.
        /// </summary>
        private void Carousel_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            ButtonPlayer.IsVisible = MsliderModel[e.NewValue].IsItemPurchased;
            if (MsliderModel[e.NewValue].IsItemPurchased)
            {
                ChangeMusic(e.NewValue);
                if (!App.IsPlaying)
                {
                    service.MusicAction(ActionView.PlayFlage, "", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                    App.IsPlaying = true;
                   
                }
               
            }
            else if (App.IsPlaying)
            {
                service.MusicAction(ActionView.PauseFlage, "", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                App.IsPlaying = false;                
            }            
        }

        public async void OnClose()
        {
            await M_close_TaskView();
        }
        private Task M_close_TaskView()
        {
            if (Mcontent.Children.Count == 2)
            {
                Mcontent.Children.RemoveAt(1);
            }

            // Handlers are detached first, so events from the carousel being emptied no longer
            // reach this page.
            Carousel.PositionSelected -= Carousel_PositionSelected;
            Carousel.Scrolled -= Carousel_Scrolled;
            // Clears the carousel's list; MsliderModel keeps a copy of it for a download that is
            // still running, until M_start_taskview reads it again.
            MsliderModel = new List<SliderModel>(MsliderModel);
            Carousel.ItemsSource.GetList().Clear();
            // A null Carousel tells File_Download_Completed that the page is closed and that no
            // rebuild is needed.
            Carousel = null;
            // A minimized app that was playing sends play with the ClosingApp type, so sound
            // continues while minimized; any other close pauses it.
            if (App.IsPlaying && App.IsMinimized)
            {
                App.IsPlaying = true;
                service.MusicAction(ActionView.PlayFlage, "", 0, ActionType.ClosingApp, ActionSource.UI, ViewType.HomeScreen);
            }
            else
            {
                service.MusicAction(ActionView.PauseFlage, "", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
            }

            return Task.FromResult(0);
        }

        public void File_DownloadProgress_Changed(DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100 and Progress from 0 to 1, so 45 becomes 0.45.
            CurrentProgressBar.Progress = e.ProgressPercentage / 100.0;
        }

        public void File_Download_Completed(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Rebuilds the same path used for the request, so the saved model points at the
            // downloaded file.
            string data = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + CurrentDownloadingItem.RemoteData[RemoteDataIndex].Name;
            // The entry index decides which field gets the path: 0 the placeholder image, 1 the
            // scene image, 2 the sound.
            switch (RemoteDataIndex)
            {
                case 0:
                    MsliderModel[CurrentDownloadingItem.Cindex].ImageUriPlaceHolder = data;
                    break;
                case 1:
                    MsliderModel[CurrentDownloadingItem.Cindex].ImageUri = data;
                    break;
                case 2:
                    MsliderModel[CurrentDownloadingItem.Cindex].SoundUri = data;
                    break;
            }

            // On failure, the cell's button comes back and RemoteDataIndex returns to -1, so a new
            // tap starts again from entry 0.
            if (e.Error != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CurrentProgressBar.IsVisible = false;
                    CurrentPurchasebutton.IsVisible = true;
                    RemoteDataIndex = -1;
                });
            }
            else
            {
                // Entries are chained: each successful completion starts the next fetch from
                // inside this callback, so a full item takes three completions, for entries 0, 1
                // and 2.
                if (RemoteDataIndex < 2)
                {
                    RemoteDataIndex++;
                    downloader.DownloadFileFromURLToPath(CurrentDownloadingItem.RemoteData[RemoteDataIndex].Uri, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + CurrentDownloadingItem.RemoteData[RemoteDataIndex].Name);
                }
                else
                {
                    // Model changes and the rebuild run on the UI thread. RemoteDataIndex is reset
                    // before the rebuild, so new downloads are allowed.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Marking the item downloaded makes its button open the Premuim page on
                        // the next tap, and the new label and lock icon appear on that button.
                        MsliderModel[CurrentDownloadingItem.Cindex].Isdownloaded = true;
                        MsliderModel[CurrentDownloadingItem.Cindex].LabelText = "Buy";
                        MsliderModel[CurrentDownloadingItem.Cindex].LabelImage = "lock.png";
                        // The whole list, file paths included, is written back to
                        // MY_SLIDER_CONTENT, which M_start_taskview reads.
                        Application.Current.Properties["MY_SLIDER_CONTENT"] = Newtonsoft.Json.JsonConvert.SerializeObject(MsliderModel);
                        await Application.Current.SavePropertiesAsync();
                        RemoteDataIndex = -1;
                        // An open page swaps its carousel for one built from the saved JSON; a
                        // closed page builds it when it starts again.
                        if (Carousel != null)
                        {
                            Carousel.PositionSelected -= Carousel_PositionSelected;
                            Carousel.Scrolled -= Carousel_Scrolled;
                            Mcontent.Children.Remove(Carousel);
                            await M_start_taskview();
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Turns a string containing a slash into a file image source, such as a MyDocuments path
    /// stored after a download. A value without a slash is returned unchanged for the binding to
    /// use as it is, and null stays null.
    /// </summary>
    class FromAbsolutePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            if (!value.ToString().Contains("/"))
            {
                return value;
            }
            return ImageSource.FromFile(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// The negation of IsItemPurchased: the placeholder and the purchase button show only for an
    /// item that is not purchased.
    /// </summary>
    class IsItemPurchasedValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
