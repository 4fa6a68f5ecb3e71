/*
 * Shows a scrollable, wrapping set of story tiles built once from the JSON list stored under
 * MY_STORY, and handles downloading and opening them. A tap on a tile's picture opens the story in
 * a PlayView when it is purchased and downloaded, opens the premium page when it is only
 * downloaded, or queues a download, while the small button on the tile queues or cancels.
 * Downloads pass through a queue handled one at a time: StartDownload takes the head, and the
 * completion callback saves the result and calls StartDownload again until the queue is empty.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using RelaxMeDude2.Models;
using System;
using Newtonsoft.Json;
using RelaxMeDude2.Services;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Net;
using RelaxMeDude2.Interfaces;
using System.IO;

namespace RelaxMeDude2.Views
{
    public class MyStories : ScrollView, IPageStates, IFileDownloader
    {
        /// <summary>
        /// Loaded once in the constructor; download results are written back into it by Cindex
        /// position and then persisted.
        /// </summary>
        List<ItemModel> MusicList;
        FlexLayout Mlist;
        /// <summary>
        /// Holds the object[] parameters of waiting tiles, each the tile's progress-and-button
        /// StackLayout and its ItemModel; the active download has already been removed from it.
        /// </summary>
        List<object> DownloadQueue = new List<object>();
        /// <summary>
        /// bar, DownloadButton and CurrentFile belong to the download in progress and are replaced
        /// by each StartDownload.
        /// </summary>
        ProgressBar bar;
        ImageButton DownloadButton;
        ItemModel CurrentFile;
        bool IsDownloadBusy = false;
        /// <summary>
        /// Set by a cancel tap on the active download and cleared once the completion callback has
        /// reset that tile.
        /// </summary>
        bool IsDownloadCancel = false;

        PlayView MplayViewPage;
        FileDownloader MyDownloader;

        public MyStories(HomePage homePage) : base()
        {
            MusicList = JsonConvert.DeserializeObject<List<ItemModel>>(Application.Current.Properties["MY_STORY"].ToString());
            Mlist = new FlexLayout
            {
                Padding = new Thickness(0, 0, 0, homePage.MainMenu.Height + 10),
                Wrap = FlexWrap.Wrap,
                AlignContent = FlexAlignContent.SpaceAround,
                AlignItems = FlexAlignItems.Start,
                JustifyContent = FlexJustify.SpaceAround,
                VerticalOptions = LayoutOptions.Start
            };
            for (int i = 0; i < MusicList.Count; i++)
            {
                // Its image starts as LockImage and the download code switches it among
                // download.png, cross.png and slock.png; it is hidden only when the story is both
                // purchased and downloaded.
                var button = new ImageButton
                {
                    Command = new Command((x) =>
                    {
                        Mtap_Tapped(x);
                    }),
                    IsVisible = !MusicList[i].IsItemPurchased || !MusicList[i].IsDownloaded,
                    Source = MusicList[i].LockImage,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                var gestureRecognizer = new TapGestureRecognizer();
                var stk = new StackLayout { Spacing = 0, Children = {

                        new Grid
                        {
                            RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Auto}
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = GridLength.Auto}
                            },
                            GestureRecognizers ={ gestureRecognizer},
                            Children =
                            {
                                {new Image{ Aspect=Aspect.AspectFit,Source=MusicList[i].Icon,},0,0},
                                {new StackLayout
                                {
                                    // This inner StackLayout becomes button.Parent; child 0 is the
                                    // progress bar and child 1 the button, indexes that
                                    // StartDownload and Mtap_Tapped rely on.
                                    Margin=new Thickness(15,5,15,0),
                                    Orientation=StackOrientation.Horizontal,
                                    VerticalOptions=LayoutOptions.Start,
                                    HorizontalOptions=LayoutOptions.Fill,
                                    Children =
                                    {
                                        new ProgressBar
                                        {
                                            IsVisible=!MusicList[i].IsDownloaded,
                                            BackgroundColor=Color.Transparent,
                                            VerticalOptions=LayoutOptions.Center,
                                            HorizontalOptions=LayoutOptions.FillAndExpand,
                                            ProgressColor=Color.Green
                                        },
                                        button

                                    }
                                },0,0 }
                            }
                        },
                        new Label
                        {
                            Margin=new Thickness(0,0,0,5),
                            FontSize=Device.GetNamedSize(NamedSize.Small,typeof(Label)),
                            HorizontalTextAlignment=TextAlignment.Center,
                            TextColor=Color.White,
                            Text=MusicList[i].Description,
                            MaxLines=2,
                            LineBreakMode=LineBreakMode.WordWrap
                        }
                    } };
                // The button is already inside the inner StackLayout, so Parent is that layout.
                // The button and the picture tap each get their own object[], and the queue
                // matches entries by that array reference.
                button.CommandParameter = new object[] { button.Parent, MusicList[i] };
                gestureRecognizer.CommandParameter = new object[] { button.Parent, MusicList[i] };
                gestureRecognizer.Command = new Command((x) =>
                {
                    var item = (x as object[])[1] as ItemModel;
                    // Purchased and downloaded stories open in a new PlayView that takes the place
                    // of the current page.
                    if (item.IsItemPurchased && item.IsDownloaded)
                    {
                        homePage.IsPlayPageOnScreen = true;
                        MplayViewPage = new PlayView(item, homePage);
                        homePage.MainContainer.Children.Add(MplayViewPage);

                        homePage.CurrentPage = MplayViewPage;
                        // With the current page at index 0, the PlayView just added sits at index
                        // 1 and slides in over 300 ms; Onstart runs and index 0 is then removed.
                        homePage.MainContainer.Children[1].TranslateTo(0, 0, 300, Easing.Linear);
                        homePage.CurrentPage.Onstart();
                        homePage.MainContainer.Children.RemoveAt(0);
                    }
                    else
                    {
                        if (item.IsDownloaded)
                        {
                            // Downloaded but unpurchased stories open the premium page.
                            Navigation.PushModalAsync(new Premuim());
                        }
                        else
                        {
                            // A picture tap only starts a download when the button shows
                            // download.png; unlike the button, it never cancels.
                            if (((((x as object[])[0] as StackLayout).Children[1] as ImageButton).Source as FileImageSource).File == "download.png")
                            {
                                Mtap_Tapped(x);
                            }
                        }
                    }
                });

                Mlist.Children.Add(stk);
            }
            var stk1 = new StackLayout { HorizontalOptions = LayoutOptions.Center, Children = { new Label
                    {
                        Margin=new Thickness(0,10,0,10),
                        VerticalOptions=LayoutOptions.Center,
                        HorizontalOptions=LayoutOptions.CenterAndExpand,
                        TextColor=Color.White,
                        FontAttributes=FontAttributes.Bold,
                        FontSize=Device.GetNamedSize(NamedSize.Large,typeof(Label)),
                        Text="Stories"
                    },Mlist} };
            this.Content = stk1;
        }
        /// <summary>
        /// Toggles a tile's download: with the cross showing it cancels, otherwise it queues an
        /// undownloaded story; the parameter is the tile's object[] of layout and item.
        /// </summary>
        void Mtap_Tapped(object e)
        {
            var stk = (e as object[])[0] as StackLayout;
            if (((((e as object[])[0] as StackLayout).Children[1] as ImageButton).Source as FileImageSource).File == "cross.png")
            {
                (((e as object[])[0] as StackLayout).Children[1] as ImageButton).Source = "download.png";
                // A tile still waiting is simply dropped from the queue; otherwise it is taken as
                // the active download, so the flag is set, the downloader is asked to cancel and
                // the completion callback resets the tile.
                if (DownloadQueue.Contains(e))
                {
                    DownloadQueue.Remove(e);
                }
                else
                {
                    IsDownloadCancel = true;
                    MyDownloader?.CancelDownload();
                }
            }
            else
            {
                var item = (e as object[])[1] as ItemModel;
                if (!item.IsDownloaded)
                {
                    DownloadQueue.Add(e);
                    // With nothing running the download starts at once and StartDownload sets the
                    // cross; while busy, the cross marks the tile as queued.
                    if (!IsDownloadBusy)
                    {
                        StartDownload();
                    }
                    else
                    {
                        (((e as object[])[0] as StackLayout).Children[1] as ImageButton).Source = "cross.png";
                    }
                }
            }
        }

        /// <summary>
        /// Takes the head of the queue and starts it; with an empty queue it clears the busy flag,
        /// which ends the chain of completion callbacks calling back here.
        /// </summary>
        private void StartDownload()
        {
            if (DownloadQueue.Count > 0)
            {
                var downloadItem = DownloadQueue[0] as object[];
                DownloadQueue.Remove(DownloadQueue[0]);
                bar = (downloadItem[0] as StackLayout).Children[0] as ProgressBar;
                DownloadButton = (downloadItem[0] as StackLayout).Children[1] as ImageButton;
                CurrentFile = downloadItem[1] as ItemModel;
                DownloadButton.Source = "cross.png";
                IsDownloadBusy = true;
                // The downloader is created on first use on the background task and then reused;
                // the file goes to MyDocuments as Title.mp3, the path the completion callback
                // checks and stores.
                Task.Factory.StartNew(() =>
                {
                    if (MyDownloader == null)
                    {
                        MyDownloader = new FileDownloader(this);
                    }
                    MyDownloader.DownloadFileFromURLToPath(CurrentFile.Uri, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + CurrentFile.Title + ".mp3");
                });
            }
            else
            {
                IsDownloadBusy = false;
            }
        }


        /// <summary>
        /// Nothing to do here because the tiles are built once in the constructor.
        /// </summary>
        public void Onstart()
        {
        }

        public void OnClose()
        {
            // Closes the last PlayView opened from this page, if any.
            if (MplayViewPage != null)
                MplayViewPage.OnClose();
        }
        public void File_DownloadProgress_Changed(DownloadProgressChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
                    {
                        // Progress is bytes received over the item's stored FileSize, so 2,500,000
                        // of 5,000,000 bytes shows 0.5; the total comes from the saved data, not
                        // from the download.
                        bar.Progress = e.BytesReceived / (double)CurrentFile.FileSize;
                    });
        }

        public void File_Download_Completed(AsyncCompletedEventArgs e)
        {
            // A cancel tap, an error or a download that ended cancelled all count as cancelled.
            IsDownloadCancel |= e.Error != null || e.Cancelled;
            // A run that was not cancelled still counts as cancelled when the target file is
            // missing.
            if (!IsDownloadCancel)
            {
                if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + CurrentFile.Title + ".mp3"))
                {
                    IsDownloadCancel = true;
                }
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                // The bar is reset to zero on either outcome.
                bar.Progress = 0;
                if (!IsDownloadCancel)
                {
                    DownloadButton.Source = "slock.png";
                    // The button keeps the lock image and is disabled for purchased stories.
                    DownloadButton.IsEnabled = !CurrentFile.IsItemPurchased;
                    bar.IsVisible = false;
                    // Marks the story downloaded with Uri pointing at the local file, then saves
                    // the whole list under MY_STORY without awaiting, so the tile state survives a
                    // restart.
                    MusicList[CurrentFile.Cindex].IsDownloaded = true;
                    MusicList[CurrentFile.Cindex].LockImage = "slock.png";
                    MusicList[CurrentFile.Cindex].Uri = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + CurrentFile.Title + ".mp3";
                    Application.Current.Properties["MY_STORY"] = JsonConvert.SerializeObject(MusicList);
                    Xamarin.Forms.Application.Current.SavePropertiesAsync();
                }
                else
                {
                    // The tile goes back to download.png and the flag is cleared so the next
                    // download starts uncancelled.
                    DownloadButton.Source = "download.png";
                    IsDownloadCancel = false;
                }
                // Runs on both outcomes, so a cancel or failure still moves on to the next queued
                // tile.
                StartDownload();
            });
        }
    }
}
