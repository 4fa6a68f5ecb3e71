/*
 * Builds the app's root screen: a content area that shows one section view at a time, a side menu
 * that slides in from the left, and a bottom bar of five icon tabs that switches between them.
 * ChangeEffect handles every tab tap by closing the current IPageStates view, swapping the tab
 * icons, putting the new view into MainContainer and starting it. The page lifecycle overrides
 * tell the injected IService what to do with playback as the page appears and disappears, using
 * App-wide flags. OnAppearing also rebuilds the stories view when the static NeedToreloadPage flag
 * asks for it. When a subscription is stored as active, it checks the purchases again through
 * WasItemPurchased and rewrites the stored purchase flags on mixer, story and slider items.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using RelaxMeDude;
using RelaxMeDude2.Configuration;
using RelaxMeDude2.Data;
using RelaxMeDude2.Interfaces;
using RelaxMeDude2.Models;
using RelaxMeDude2.Views;
using Plugin.InAppBilling.Abstractions;
using Plugin.InAppBilling;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ItemType = Plugin.InAppBilling.Abstractions.ItemType;

// ReSharper disable once InconsistentNaming
namespace RelaxMeDude2.Views
{
    /// <summary>
    /// Preserve with AllMembers keeps the linker from stripping members of this page, including the
    /// handlers that are only wired up at run time.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class HomePage : ContentPage
    {
        /// <summary>
        /// Bottom tab bar; ChangeEffect reaches the menu tab through it as Children[4], so the
        /// order of its children matters.
        /// </summary>
        public StackLayout MainMenu;
        #region CTOR

        /// <summary>
        /// The tab whose icon is shown as active; it starts as the home tab, and the menu tab is
        /// never stored here.
        /// </summary>
        private ImageButton PrevActiveTab;

        public Grid MainContainer;

        /// <summary>
        /// Platform service resolved through DependencyService and used to send playback actions.
        /// </summary>
        public IService MyService;
        /// <summary>
        /// The home view, created once and added back each time the home tab is chosen.
        /// </summary>
        private readonly MainPage main;

        /// <summary>
        /// Holds the slide-in menu; TranslationX of 0 means the menu is open, and a negative value
        /// means it sits off the left edge.
        /// </summary>
        public ContentView MenuContainer;

        /// <summary>
        /// Read when the page appears or disappears to tell moving to another page apart from the
        /// app being sent to the background or reopened.
        /// </summary>
        public bool IsNavigatingPage;

        /// <summary>
        /// Returned by OnBackButtonPressed, so while it is true the hardware back press is
        /// consumed.
        /// </summary>
        public bool IsPlayPageOnScreen;

        /// <summary>
        /// True while the home tab is selected; playback calls in the lifecycle overrides are only
        /// made in that state.
        /// </summary>
        public bool IsHomeActive;

        /// <summary>
        /// The view now inside MainContainer; it gets OnClose before it is replaced and Onstart
        /// after it is shown.
        /// </summary>
        public IPageStates CurrentPage;


        /// <summary>
        /// True until the first OnAppearing, which is where the home view first gets Onstart.
        /// </summary>
        private bool IsAppLaunched;
        private bool IsBreathePage;

        /// <summary>
        /// Static so other code can ask for the stories view to be rebuilt; OnAppearing reads it
        /// and clears it.
        /// </summary>
        public static bool NeedToreloadPage;

        /// <summary>
        /// The stories view is cached and reused across tab switches, while the mixer and breathe
        /// views are created anew each time.
        /// </summary>
        public MyStories Mstory;

        public HomePage()
        {


            IsHomeActive = true;
            IsAppLaunched = true;

            NavigationPage.SetHasNavigationBar(this, false);

            BackgroundImageSource = "backgound.jpg";

            MyService = DependencyService.Get<IService>();

            // The home view is built with a reference back to this page and becomes the first
            // current page.
            main = new MainPage(this);
            CurrentPage = main;
            // StyleId holds the tab index that ChangeEffect switches on. Icon file names follow a
            // pattern: an inactive icon has an "A" prefix and the active one does not, so home
            // starts active as "home.png".
            var HomeIcon = new ImageButton
            {
                StyleId = "0",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = "home.png",
            };
            HomeIcon.Clicked += ChangeEffect;
            var homeText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Children = {
                    HomeIcon,
                    new Label{Text="Home",TextColor=Color.White,HorizontalOptions=LayoutOptions.Center}
                }
            };
            PrevActiveTab = HomeIcon;
            HomeIcon.Clicked += ChangeEffect;

            var StoryIcon = new ImageButton
            {
                StyleId = "1",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = "Astory.png",
            };
            var StoryIconText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Children = {
                    StoryIcon,
                    new Label{Text="Stories",TextColor=Color.White,HorizontalOptions=LayoutOptions.Center}
                }
            };
            StoryIcon.Clicked += ChangeEffect;

            var MixerIcon = new ImageButton
            {
                StyleId = "2",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = "Amusic.png",
            };
            var MixerIconText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Children = {
                    MixerIcon,
                    new Label{Text="Mixture",TextColor=Color.White,HorizontalOptions=LayoutOptions.Center}
                }
            };
            MixerIcon.Clicked += ChangeEffect;


            var BreatheIcon = new ImageButton
            {
                StyleId = "3",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = "Abreathe.png",
            };
            var breatheText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Children = {
                    BreatheIcon,
                    new Label{Text="Breathe",TextColor=Color.White,HorizontalOptions=LayoutOptions.Center}
                }
            };
            BreatheIcon.Clicked += ChangeEffect;
            var MenuIcon = new ImageButton
            {
                StyleId = "4",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = "Amenu.png",
            };
            var menuText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Children = {
                    MenuIcon,
                    new Label{Text="Menu",TextColor=Color.White,HorizontalOptions=LayoutOptions.Center}
                }
            };
            MenuIcon.Clicked += ChangeEffect;
            MainMenu = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                GestureRecognizers = {
                        new TapGestureRecognizer {
                            Command = new Command (() => { })
                        },

                                                new PanGestureRecognizer (),
                    },

                Children = {
                    homeText,
                    StoryIconText,
                    MixerIconText,
                    breatheText,
                    menuText,
                }
            };

            MainContainer = new Grid();

            MainContainer.Children.Add(main);

            MenuContainer = new ContentView();

            MenuContainer.BindingContext = this;

            MenuContainer.SetBinding(VisualElement.TranslationXProperty, new Binding("Width", converter: new NegateConverter()));

            // The menu starts off the left edge by a full screen width, which makes it hidden at
            // launch.
            MenuContainer.TranslationX = -RelaxMeDude.App.ScreenWidth;

            // The content area and the menu share one grid cell, so the menu draws over the
            // section view; the tab bar fills the whole page but ends up at the bottom because of
            // its EndAndExpand vertical option.
            Content = new AbsoluteLayout
            {
                Children =
                {
                     {new Grid
                     {
                     Children={ MainContainer , MenuContainer} }
                     ,new Rectangle(0, 0, 1, 1),AbsoluteLayoutFlags.All},


                     {MainMenu,new Rectangle(0, 0, 1, 1),AbsoluteLayoutFlags.All}
                }
            };
        }

        /// <summary>
        /// Handles a tap on any tab. Tabs 0 to 3 swap the section view, and tab 4 only opens or
        /// closes the menu.
        /// </summary>
        private void ChangeEffect(object sender, EventArgs args)
        {
            var _sender = sender as ImageButton;
            // Tapping the tab that is already active does nothing, except for the menu tab, which
            // toggles on every tap.
            if (PrevActiveTab.StyleId.Equals(_sender.StyleId) && !PrevActiveTab.StyleId.Equals("4"))
            {
                return;
            }

            // Only section tabs close the current view and change which icon is active. The menu
            // tab leaves PrevActiveTab alone.
            if (_sender.StyleId != "4")
            {
                CurrentPage?.OnClose();
                // If the menu is open when a section tab is tapped, it slides shut and the menu
                // icon goes back to its inactive image.
                if (MenuContainer.TranslationX == 0)
                {
                    MenuContainer.TranslateTo(-Width, 0, 250, Easing.Linear);
                    ((MainMenu.Children[4] as StackLayout).Children[0] as ImageButton).Source = "Amenu.png";
                }

                var tabName = (_sender.Source as FileImageSource).File;

                // Drops the first character to show the active icon, for example "Astory.png"
                // becomes "story.png".
                _sender.Source = tabName.Substring(1, tabName.Length - 1);

                var prevTab = (PrevActiveTab.Source as FileImageSource).File;

                // Adds the prefix back to the tab that was active, for example "home.png" becomes
                // "Ahome.png". Every icon must keep to this naming pattern, or the files will not
                // match.
                PrevActiveTab.Source = "A" + prevTab;

                PrevActiveTab = _sender;
            }

            // Reset on every tap and set again only in case "3", so it is true only while the
            // breathe view is current.
            IsBreathePage = false;

            // Each section case relies on MainContainer holding exactly one child. The new view is
            // added at index 1 and started, then RemoveAt(0) drops the old view, so the new one
            // ends up alone at index 0.
            switch (_sender.StyleId)
            {
                case "0":
                    MainContainer.Children.Add(main);
                    CurrentPage = main;

                    // Choosing home also marks the app as playing.
                    RelaxMeDude.App.IsPlaying = IsHomeActive = true;

                    CurrentPage?.Onstart();
                    MainContainer.Children.RemoveAt(0);
                    break;

                case "1":
                    // The cached stories view is reused when it exists; it is created only the
                    // first time it is needed.
                    Mstory = Mstory ?? new MyStories(this);
                    MainContainer.Children.Add(Mstory);
                    CurrentPage = Mstory;

                    CurrentPage?.Onstart();
                    MainContainer.Children.RemoveAt(0);
                    IsHomeActive = false;
                    break;

                case "2":
                    var mixer = new MyMixer(this);
                    MainContainer.Children.Add(mixer);
                    CurrentPage = mixer;

                    CurrentPage?.Onstart();
                    MainContainer.Children.RemoveAt(0);
                    IsHomeActive = false;

                    break;

                case "3":
                    IsBreathePage = true;
                    var breathe = new Breathe(this);
                    MainContainer.Children.Add(breathe);
                    CurrentPage = breathe;

                    CurrentPage?.Onstart();
                    MainContainer.Children.RemoveAt(0);
                    IsHomeActive = false;
                    break;

                // Toggles the menu: when open (TranslationX 0) it slides back by the page width
                // and the icon turns inactive, otherwise it slides to 0 and the icon turns active.
                case "4":
                    // substitutes for menu
                    if (MenuContainer.TranslationX == 0)
                    {
                        MenuContainer.TranslateTo(-Width, 0, 200, Easing.Linear);
                        _sender.Source = FileImageSource.FromFile("Amenu.png");

                    }
                    else
                    {
                        MenuContainer.TranslateTo(0, 0, 200, Easing.Linear);
                        _sender.Source = "menu.png";
                    }

                    break;
            }
        }

        #endregion

        #region Page Methods

        /// <summary>
        /// Runs on launch, when coming back from a pushed page, and when the app returns to the
        /// foreground. The steps below sort these cases by IsNavigatingPage and IsAppLaunched
        /// before doing any reload or subscription check.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // When coming back from another page, home playback resumes as ongoing UI; otherwise
            // the service is told that the app is opening.
            if (IsNavigatingPage)
            {
                if (IsHomeActive)
                {
                    RelaxMeDude.App.IsPlaying = true;
                    MyService.MusicAction(ActionView.PlayFlage, "", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                }
            }
            else
            {
                if (IsHomeActive)
                {
                    MyService.MusicAction(ActionView.PlayFlage, "", 0, ActionType.OpeningApp, ActionSource.UI, ViewType.HomeScreen);

                    if (RelaxMeDude.App.currentStatus == null) {
                        RelaxMeDude.App.currentStatus = new CurrentStatus();
                    }
                    // IsInited is true unless the stored status has action source KilledBoth, and
                    // it is also true whenever the app was minimized.
                    MainPage.IsInited = RelaxMeDude.App.currentStatus.MactionSource != ActionSource.KilledBoth || RelaxMeDude.App.IsMinimized;
                }
            }

            // The home view is started only on the first appearance; after that, Onstart comes
            // from tab switches.
            if (IsAppLaunched)
            {
                IsAppLaunched = false;
                CurrentPage?.Onstart();
            }
            else if (IsBreathePage)
            {
                CurrentPage?.OnClose();
            }

            // The current view is closed, a new stories view replaces the cached one, and it is
            // swapped in only if stories was on screen. Onstart then runs on whichever view is
            // current.
            if (NeedToreloadPage)
            {
                NeedToreloadPage = false;
                CurrentPage.OnClose();
                var storiesOnScreen = CurrentPage == Mstory;
                Mstory = new MyStories(this);
                if (storiesOnScreen)
                {
                    MainContainer.Children.Add(Mstory);
                    CurrentPage = Mstory;
                    MainContainer.Children.RemoveAt(0);
                }
                CurrentPage.Onstart();
            }

            // Both flags are cleared so the next disappearance is read as leaving the app unless
            // IsNavigatingPage is set again first.
            RelaxMeDude.App.IsMinimized = IsNavigatingPage = false;

            // The menu and the stories view are built 500 ms later on the main thread. StartNew
            // with an async lambda finishes its outer task at the first await, so OnAppearing goes
            // on without waiting for the delay.
            if (Mstory == null)
            {
                await Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(500);
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        MenuContainer.Content = new Menu(this);
                        Mstory = Mstory ?? new MyStories(this);
                    });

                });


            }

            // Checks again only when a subscription is stored as active; the stored value must
            // exist and be a bool, or the cast fails.
            if ((bool)Xamarin.Forms.Application.Current.Properties["HAS_SUBSCRIPTION"])
            {
                await Task.Factory.StartNew(async () =>
                {
                    // The checks stop at the first plan found: if weekly is found, monthly and
                    // yearly are never queried. Each check shows its own alert, so a user with no
                    // plan sees three.
                    var finished = await WasItemPurchased(Constants.WEEKLY_SUBSCRIPTION_ID)
                        || await WasItemPurchased(Constants.MONTHLY_SUBSCRIPTION_ID)
                        || await WasItemPurchased(Constants.YEARLY_SUBSCRIPTION_ID);

                    // In both branches the three stored JSON lists are read, each item's
                    // IsItemPurchased is set to the result, and the lists are written back and
                    // saved, so every item follows the subscription state.
                    if (finished)
                    {
                        var mixer = new List<MixerModel>(JsonConvert.DeserializeObject<List<MixerModel>>(Xamarin.Forms.Application.Current.Properties["MIXER_DATA"].ToString()));
                        var stories = new List<ItemModel>(JsonConvert.DeserializeObject<List<ItemModel>>(Xamarin.Forms.Application.Current.Properties["MY_STORY"].ToString()));
                        var sliders = new List<SliderModel>(JsonConvert.DeserializeObject<List<SliderModel>>(Xamarin.Forms.Application.Current.Properties["MY_SLIDER_CONTENT"].ToString()));

                        foreach (var item in mixer)
                        {
                            item.IsItemPurchased = true;
                        }
                        foreach (var item in stories)
                        {
                            item.IsItemPurchased = true;
                        }
                        foreach (var item in sliders)
                        {
                            item.IsItemPurchased = true;
                        }

                        Xamarin.Forms.Application.Current.Properties["MIXER_DATA"] = JsonConvert.SerializeObject(mixer);
                        Xamarin.Forms.Application.Current.Properties["MY_STORY"]   = JsonConvert.SerializeObject(stories);
                        Xamarin.Forms.Application.Current.Properties["MY_SLIDER_CONTENT"] = JsonConvert.SerializeObject(sliders);
                        Xamarin.Forms.Application.Current.Properties["HAS_SUBSCRIPTION"] = true;

                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    }
                    else
                    {
                        var mixer = new List<MixerModel>(JsonConvert.DeserializeObject<List<MixerModel>>(Xamarin.Forms.Application.Current.Properties["MIXER_DATA"].ToString()));
                        var stories = new List<ItemModel>(JsonConvert.DeserializeObject<List<ItemModel>>(Xamarin.Forms.Application.Current.Properties["MY_STORY"].ToString()));
                        var sliders = new List<SliderModel>(JsonConvert.DeserializeObject<List<SliderModel>>(Xamarin.Forms.Application.Current.Properties["MY_SLIDER_CONTENT"].ToString()));
                        foreach (var item in mixer)
                        {
                            item.IsItemPurchased = false;
                        }
                        foreach (var item in stories)
                        {
                            item.IsItemPurchased = false;
                        }
                        foreach (var item in sliders)
                        {
                            item.IsItemPurchased = false;
                        }

                        Xamarin.Forms.Application.Current.Properties["MIXER_DATA"] = JsonConvert.SerializeObject(mixer);
                        Xamarin.Forms.Application.Current.Properties["MY_STORY"]   = JsonConvert.SerializeObject(stories);
                        Xamarin.Forms.Application.Current.Properties["MY_SLIDER_CONTENT"] = JsonConvert.SerializeObject(sliders);

                        Xamarin.Forms.Application.Current.Properties["HAS_SUBSCRIPTION"] = false;

                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    }

                });
            }
        }

        /// <summary>
        /// IsMinimized is true when the page disappears without a page navigation, meaning the app
        /// itself is being left.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            RelaxMeDude.App.IsMinimized = !IsNavigatingPage;

            // When the app goes to the background from any section other than home, the playing
            // flag is cleared.
            if (RelaxMeDude.App.IsMinimized && !IsHomeActive)
            {
                RelaxMeDude.App.IsPlaying = false;
            }

            if (IsHomeActive)
            {
                // When leaving the app from home while playing, playback is sent as continuing on
                // close; in every other home case it is paused.
                if (RelaxMeDude.App.IsPlaying && RelaxMeDude.App.IsMinimized)
                {
                    RelaxMeDude.App.IsPlaying = true;
                    MyService.MusicAction(ActionView.PlayFlage, "", 0, ActionType.ClosingApp, ActionSource.UI, ViewType.HomeScreen);
                }
                else
                {
                    MyService.MusicAction(ActionView.PauseFlage, "", 0, ActionType.UIOnGoing, ActionSource.UI, ViewType.HomeScreen);
                }
            }
            // Closing the breathe view here pairs with the OnClose in OnAppearing for the same
            // flag.
            if (IsBreathePage)
            {
                CurrentPage?.OnClose();
            }
        }

        /// <summary>
        /// Closes the current view when it is not home. Returning IsPlayPageOnScreen decides
        /// whether the system back action is cancelled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!IsHomeActive)
            {
                CurrentPage?.OnClose();
            }
            return IsPlayPageOnScreen;
        }

        #endregion

        /// <summary>
        /// Connects for subscriptions, looks for a purchase whose ProductId matches, and reports
        /// the result in an alert. Every path returns false except a match.
        /// </summary>
        public async Task<bool> WasItemPurchased(string productId)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                // If it cannot connect, it returns false after an alert; the finally block still
                // runs and disconnects.
                var connected = await billing.ConnectAsync(ItemType.Subscription);
                if (!connected)
                {
                    //we are offline or can't connect, don't try to purchase
                    await DisplayAlert("Alert", "Could not connect to service, try again", "Ok");
                    return false;
                }

                //check purchases
                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);

                //check for null just incase
                if (purchases?.Any(p => p.ProductId == productId) ?? false)
                {
                    await DisplayAlert("Restore", "Subscrition restored successfully", "Ok");
                    return true;
                }
                else
                {
                    await DisplayAlert("Restore", "You have not subscribe any plan!", "Ok");

                    return false;
                }
            }
            catch (InAppBillingPurchaseException)
            {
                await DisplayAlert("Error", "Subscrition failed due to unkown error, try again", "Ok");

                return false;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Subscrition failed due to unkown error, try again", "Ok");

                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns and both catch blocks.
                await billing.DisconnectAsync();
            }
        }
    }
}
