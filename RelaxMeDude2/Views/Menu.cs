/*
 * Builds the side menu: a background image under a stack holding a header and, for each of six
 * fixed entries, a tappable row with an icon and a name followed by a separator. A tap passes the
 * row's MenuModel to MyTap, which picks the action by the entry's Name: opening a modal page,
 * opening a link, or sharing fixed text. After any action the menu container moves left by the
 * menu's width to hide it. IsBusy drops taps that arrive while an earlier action is still
 * awaiting.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using RelaxMeDude;
using RelaxMeDude2.Models;
using RelaxMeDude2.Services;
using Xamarin.Forms;

namespace RelaxMeDude2.Views
{
    public class Menu : Grid
    {
        HomePage HomePage;
        /// <summary>
        /// Set while MyTap runs, so a second tap during an awaited modal push is ignored.
        /// </summary>
        bool IsBusy = false;
        public Menu(HomePage homePage)
        {
            HomePage = homePage;
            StackLayout sLayout = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#484848A6"),
                Spacing = 10
            };
            // Of these fields, the menu reads only Name and Icon: Name picks the action in MyTap
            // and Icon sets the row image.
            List<MenuModel> MyData = new List<MenuModel>()
            {
               new MenuModel () { Name= "Rate Us", Icon="rate.png",Type=ItemType.Tlink},
               new MenuModel () { Name= "More Apps", Icon="more.png",Type=ItemType.Tlink},
               new MenuModel () { Name= "Share", Icon="share.png", Type=ItemType.Tlink},
               new MenuModel () { Name= "About Us", Icon="about.png",PageItem=typeof(About), Type=ItemType.Tpage},
               new MenuModel () { Name= "FeedBack", Icon="feedback.png", PageItem=typeof(About), Type=ItemType.Tpage},
               new MenuModel () { Name= "Subscription", Icon="subscription.png", PageItem=typeof(About),Type=ItemType.Tlink}
            };
            sLayout.Children.Add(new Label()
            {
                Text = "More",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 15,
                TextColor = Color.White
            });
            foreach (MenuModel item in MyData)
            {
                sLayout.Children.Add(new StackLayout()
                {
                    GestureRecognizers = {
                            new TapGestureRecognizer()
                            {
                                // The row's own MenuModel is the command parameter, so MyTap
                                // receives the entry that was tapped.
                                CommandParameter = item,
                                Command=  new Command((x) =>
                                {
                                    MyTap (x);
                                })
                            }
                        },
                    HorizontalOptions = LayoutOptions.Fill,
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                            new Image()
                            {
                                WidthRequest=40,
                                HeightRequest=40,
                                Source = item.Icon,
                                Margin=new Thickness(20,0,0,0)
                            },
                            new Label()
                            {
                                Text=item.Name,
                                TextColor=Color.White,
                                Margin = new Thickness(20,0,0,0),
                                VerticalOptions=LayoutOptions.Center
                            }
                        }
                });
                sLayout.Children.Add(new CachedImage()
                {
                    Margin = new Thickness(0, 0, 70, 0),
                    Source = "separator.png",
                    HorizontalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFit
                });
            }
            // Both children go in cell 0,0; the background is added first, so the stack draws over
            // it.
            Children.Add(new CachedImage()
            {
                Aspect = Aspect.AspectFill,
                Source = "backgound.jpg"
            }, 0, 0);
            Children.Add(sLayout, 0, 0);
        }

        /// <summary>
        /// Names must match the strings in the list exactly; an unknown name does nothing but still
        /// hides the menu.
        /// </summary>
        private async void MyTap(object x)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            switch ((x as MenuModel).Name)
            {
                case "FeedBack":
                    // IsNavigatingPage marks a modal page, so the home page resumes playback on
                    // return.
                    HomePage.IsNavigatingPage = true;
                    // About is given false for feedback and true for about. The push is awaited,
                    // so IsBusy stays set until it completes.
                    await Navigation.PushModalAsync(new About(false), false);
                    break;
                case "About Us":
                    HomePage.IsNavigatingPage = true;
                    await Navigation.PushModalAsync(new About(true), false);
                    break;
                case "Rate Us":
                    // Rating opens the store page for the running platform; the Android link is
                    // built from App.PackageName.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Device.OpenUri(new Uri("https://itunes.apple.com/us/app/cloud-storage-drive/id1450479116"));
                    }
                    else
                    {
                        Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=" + App.PackageName));
                    }
                    break;
                case "Share":
                    // Share hands a fixed message to ShareText on the home page's service.
                    HomePage.MyService.ShareText("Are You Struggling with #Insomnia, #Anxiety, #Stress & #Sleep Disorder? #Relaxing #Sounds for Sleeping is Best App for You. Download Now for Free Google Play Store https://bit.ly/2D2UGq9 & Apple App Store https://apple.co/2I4BVXd");
                    break;
                case "More Apps":
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Device.OpenUri(new Uri("https://www.google.com"));
                    }
                    else
                    {
                        Device.OpenUri(new Uri("https://play.google.com/store/apps/developer?id=Dorvovia"));
                    }
                    break;
                case "Subscription":
                    HomePage.IsNavigatingPage = true;
                    // Subscription also sets IsNavigatingPage, but unlike the other pages it is
                    // pushed with the default animation.
                    await Navigation.PushModalAsync(new Premuim());
                    break;
                default:
                    break;
            }
            // Moving the container left by the menu's own width places it just off screen.
            HomePage.MenuContainer.TranslationX = -Width;
            IsBusy = false;
        }
    }

    /// <summary>
    /// Parses the value's text as a double and negates it, so 250 becomes -250; text that is not a
    /// number makes double.Parse throw. ConvertBack returns the value unchanged.
    /// </summary>
    class NegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return -(double.Parse(value.ToString()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
