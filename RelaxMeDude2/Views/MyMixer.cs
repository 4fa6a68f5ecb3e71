/*
 * Builds a mixer screen of 28 sound tiles, seven columns of four, from the JSON list stored under
 * MIXER_DATA, and lets the user layer looping sounds. A tile tap runs AddToMixer, which downloads
 * the sound, opens the premium page, stops that tile's player or starts a new looping player.
 * Downloads run one at a time on a background task, and the progress and completion callbacks
 * update that tile on the main thread and write the updated list back to the app properties.
 * Onstart must run before any tap, and OnClose stops and disposes the players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Net;
using RelaxMeDude2.Interfaces;
using RelaxMeDude2.Services;
using RelaxMeDude2.Models;
using Newtonsoft.Json;

namespace RelaxMeDude2.Views
{
    class MyMixer : Xamarin.Forms.StackLayout, IPageStates, IFileDownloader
    {
        /// <summary>
        /// Loaded from the app properties in Onstart and null until then; each tile's command
        /// parameter holds a reference to one of these entries.
        /// </summary>
        List<MixerModel> MixerItems;
        /// <summary>
        /// Set for the span of one AddToMixer call; a tap that arrives while it is set is ignored.
        /// </summary>
        bool IsFuncBusy = false;
        HomePage homePage;
        Xamarin.Forms.StackLayout columns;
        /// <summary>
        /// Mplayers and MplayersIndexer are parallel lists: the player at position k plays the item
        /// whose Cindex is at position k of MplayersIndexer, so every add and remove touches both
        /// to keep the positions aligned.
        /// </summary>
        List<ISimpleAudioPlayer> Mplayers = new List<ISimpleAudioPlayer>();
        List<int> MplayersIndexer = new List<int>();
        FileDownloader MyDownloader;
        /// <summary>
        /// CurrentProgressBar, CurrentLabelImage and CurrentDownloadingItem describe the single
        /// download in progress and are read by the callbacks.
        /// </summary>
        ProgressBar CurrentProgressBar;
        Image CurrentLabelImage;
        MixerModel CurrentDownloadingItem;
        /// <summary>
        /// True from the start of a download until its completion callback runs, which limits the
        /// mixer to one download at a time.
        /// </summary>
        bool IsDownloadBusy = false;
        public MyMixer(HomePage home)
        {
            homePage = home;
            // Horizontal row holding the seven tile columns; InitGrids places it inside a
            // horizontal ScrollView.
            columns = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 40,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        public void OnClose()
        {
            // Stopping and disposing runs on a background task, so OnClose returns before the
            // players are released.
            Task.Factory.StartNew(() =>
            {
                // Iterates a copy because the loop removes from MplayersIndexer; each pass takes
                // the player at the same position in Mplayers, then removes both entries.
                foreach (var i in MplayersIndexer.ToList())
                {
                    var item = Mplayers[MplayersIndexer.IndexOf(i)];
                    if (item.IsPlaying)
                    {
                        item.Stop();
                    }
                    Mplayers.Remove(item);
                    item.Dispose();
                    MplayersIndexer.Remove(i);
                }
            });
        }

        public void Onstart()
        {
            // Re-reads the saved list on each start so earlier downloads show; the property must
            // exist and hold a JSON array, or this throws.
            MixerItems = new List<MixerModel>(JsonConvert.DeserializeObject<List<MixerModel>>(Application.Current.Properties["MIXER_DATA"].ToString()));
            // Clears both the outer children and the columns so a repeated Onstart rebuilds the
            // tiles instead of adding a second set.
            Children.Clear();
            columns.Children.Clear();
            InitGrids();
        }

        private void InitGrids()
        {
            // imgIndex walks MixerItems in order 0 to 27, filling each column top to bottom, so
            // item 5 lands in the second column, second row; the list needs at least 28 entries.
            int imgIndex = 0;
            for (int i = 0; i < 7; i++)
            {
                Xamarin.Forms.StackLayout column = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 10
                };
                for (int j = 0; j < 4; j++)
                {
                    ImageButton img = new ImageButton()
                    {
                        HeightRequest = 60,
                        WidthRequest = 60,
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Source = MixerItems[imgIndex].ImageUri,
                        Command = new Command(x =>
                        {
                            // The parameter is an object[] of the item and the tile's main button,
                            // assigned just below.
                            AddToMixer((x as object[])[0] as MixerModel, (x as object[])[1] as ImageButton);
                        })
                    };
                    img.CommandParameter = new object[] { MixerItems[imgIndex], img };
                    // Overlay shown over a tile while its sound plays; tapping it runs the same
                    // toggle for that item.
                    ImageButton imgOff = new ImageButton()
                    {
                        IsVisible = false,
                        HeightRequest = 64,
                        WidthRequest = 64,
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Source = "effect.png",
                        Command = new Command(x =>
                        {
                            AddToMixer((x as object[])[0] as MixerModel, (x as object[])[1] as ImageButton);
                        })
                    };
                    // The overlay also passes the main button img, not itself, so AddToMixer
                    // reaches the tile's Grid through img.Parent either way.
                    imgOff.CommandParameter = new object[] { MixerItems[imgIndex], img };
                    column.Children.Add(new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Children =
                    {
                        new Grid
                        {
                            // Child order in this Grid is fixed: 0 tile button, 1 playing overlay,
                            // 2 progress bar, 3 label image. AddToMixer fetches controls by these
                            // indexes, so reordering the children breaks it.
                            HeightRequest=64,
                            WidthRequest=64,
                            HorizontalOptions=LayoutOptions.Center,
                            RowDefinitions={new RowDefinition{Height=GridLength.Auto } },
                            ColumnDefinitions={new ColumnDefinition{Width=GridLength.Auto } },
                            Children = {img,imgOff,new ProgressBar
                            {
                                IsVisible=false,
                                VerticalOptions=LayoutOptions.End,
                                ProgressColor=Color.Green,
                                HorizontalOptions=LayoutOptions.FillAndExpand,
                                BackgroundColor=Color.Transparent,
                                Margin=new Thickness(10,0,10,-4)
                            },new Image
                            {
                                IsVisible=!MixerItems[imgIndex].IsItemPurchased,
                                Source=MixerItems[imgIndex].LabelImage,
                                VerticalOptions=LayoutOptions.StartAndExpand,
                                HorizontalOptions=LayoutOptions.End
                            }
                            }
                        },

                        new Label
                        {
                            Text=MixerItems[imgIndex].Description,
                            FontSize=Device.GetNamedSize(NamedSize.Micro,typeof(Label)),
                            TextColor=Color.White,
                            VerticalOptions=LayoutOptions.Start,
                            HorizontalOptions=LayoutOptions.Center
                        }
                    }
                    });
                    imgIndex++;
                }
                columns.Children.Add(column);
            }
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            Children.Add(new Label
            {
                Margin = new Thickness(0, 10, 0, 10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "Mixer"
            });
            // Bottom padding is the main menu's height plus 10 so the last row clears the menu;
            // the height is read once, when the tiles are built.
            Children.Add(new ScrollView
            {
                Padding = new Thickness(20, 10, 10, homePage.MainMenu.Height + 10),
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Content = columns
            });
        }


        /// <summary>
        /// Picks one action per tap, checked in this order: download when not downloaded, premium
        /// page when not purchased, stop when already playing, otherwise start playing.
        /// </summary>
        private void AddToMixer(MixerModel i, ImageButton image)
        {
            if (IsFuncBusy)
            {
                return;
            }
            IsFuncBusy = true;
            if (!i.Isdownloaded)
            {
                // A tap on a second undownloaded tile during a download only shows an alert.
                if (IsDownloadBusy)
                {
                    homePage.DisplayAlert("Alert", "Downloading file is continue, try after complete", "Ok");
                    IsFuncBusy = false;
                    return;
                }
                IsDownloadBusy = true;
                // Keeps this tile's bar and label image so the callbacks, which receive only event
                // args, can update the right tile.
                CurrentProgressBar = (image.Parent as Xamarin.Forms.Grid).Children[2] as ProgressBar;
                CurrentLabelImage = (image.Parent as Xamarin.Forms.Grid).Children[3] as Image;
                CurrentDownloadingItem = i;
                CurrentLabelImage.IsVisible = false;
                CurrentProgressBar.IsVisible = true;
                // The downloader is created on the first download and reused afterwards.
                if (MyDownloader == null)
                {
                    MyDownloader = new FileDownloader(this);
                }
                // The file is saved as the item's ImageUri plus .mp3 under the platform path from
                // IService, the same path the completion callback stores as SoundUri.
                Task.Factory.StartNew(() =>
                {
                    MyDownloader.DownloadFileFromURLToPath(i.SoundUri, DependencyService.Get<IService>().GetPath() + "/" + i.ImageUri + ".mp3");
                });
            }
            else if (!i.IsItemPurchased)
            {
                // Downloaded but unpurchased items open the premium page instead of playing.
                Navigation.PushModalAsync(new Premuim());
            }
            else if (MplayersIndexer.Contains(i.Cindex))
            {
                ((image.Parent as Xamarin.Forms.Grid).Children[1] as ImageButton).IsVisible = false;
                // The player sits at the position of this Cindex in MplayersIndexer; both lists
                // then drop that entry.
                var player = Mplayers[MplayersIndexer.IndexOf(i.Cindex)];
                if (player.IsPlaying)
                {
                    player.Stop();
                }
                player.Dispose();
                Mplayers.Remove(player);
                MplayersIndexer.Remove(i.Cindex);
            }
            else
            {
                // At most 13 sounds play at once; a tap beyond that leaves the tile unchanged.
                if (MplayersIndexer.Count < 13)
                {
                    ((image.Parent as Xamarin.Forms.Grid).Children[1] as ImageButton).IsVisible = true;
                    var player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                    // A downloaded sound plays from its file, a bundled one from the assets.
                    player.Load(System.IO.File.Exists(i.SoundUri) ? System.IO.File.OpenRead(i.SoundUri) : homePage.MyService.GetFileStreamFromAsset(i.SoundUri));
                    // Looping keeps each layer playing until its tile is tapped again or the mixer
                    // closes.
                    player.Loop = true;
                    player.Play();
                    Mplayers.Add(player);
                    MplayersIndexer.Add(i.Cindex);
                }
            }
            // Every path reaches here except the two early returns, and the busy-download return
            // clears the flag itself.
            IsFuncBusy = false;
        }

        public void File_DownloadProgress_Changed(DownloadProgressChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // ProgressPercentage runs 0 to 100 while Progress expects 0 to 1, so 45 becomes
                // 0.45; the update is sent to the main thread because controls may only be changed
                // there.
                CurrentProgressBar.Progress = e.ProgressPercentage / 100.0;
            });
        }

        public void File_Download_Completed(AsyncCompletedEventArgs e)
        {
            // On failure the tile returns to its look before the download and the busy flag is
            // released so the user can retry; the item stays not downloaded.
            if (e.Error != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CurrentLabelImage.IsVisible = true;
                    CurrentProgressBar.IsVisible = false;
                    IsDownloadBusy = false;
                });
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                CurrentProgressBar.IsVisible = false;
                // On success the label switches to the slock image, and the item is marked
                // downloaded with SoundUri pointing at the local file, so the next tap reaches the
                // purchase or play branch.
                CurrentLabelImage.Source = "slock";
                CurrentLabelImage.IsVisible = true;
                // Cindex is used as the position in MixerItems, so the stored list order must
                // match each item's Cindex.
                MixerItems[CurrentDownloadingItem.Cindex].LabelImage = "slock.png";
                MixerItems[CurrentDownloadingItem.Cindex].Isdownloaded = true;
                MixerItems[CurrentDownloadingItem.Cindex].SoundUri = DependencyService.Get<IService>().GetPath() + "/" + CurrentDownloadingItem.ImageUri + ".mp3";
                // The whole list is serialized back under MIXER_DATA and saved without awaiting,
                // so Onstart shows the download after a restart.
                Application.Current.Properties["MIXER_DATA"] = JsonConvert.SerializeObject(MixerItems);
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
                // The busy flag is released only after the list is stored, inside the same
                // main-thread block.
                IsDownloadBusy = false;
            });
        }
    }
}
