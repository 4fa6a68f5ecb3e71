/*
 * Runs a sticky Android service that plays sounds bundled as app assets with one MediaPlayer, and
 * moves it in and out of the foreground with a music notification. Alongside it, Dep implements
 * IService for the shared code. Its MusicAction packs an action, a command type, an asset path, a
 * seek time, a source and a view type into intent extras and starts the service. OnStartCommand
 * reads them back with defaults. The source and type decide whether to start or stop the
 * foreground, and MyPlayer then acts on the Mplayer field. The service also reads and writes the
 * shared App flags MactionSource, IsPlaying and IsMinimized.
 */
using RelaxMeDude2.Models;
using Android.Widget;
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Media;
using Android.App;
using Android.Content;
using RelaxMeDude2.Interfaces;
using Android.Support.V4.App;
using RelaxMeDude2;


namespace RelaxMeDude.Droid
{

    /// <summary>
    /// Declared as a started service; OnBind returns null, so the shown code reaches it only
    /// through StartService intents such as those MusicAction sends.
    /// </summary>
    [Service(Label = "Music on background", Permission = "android.permission.FOREGROUND_SERVICE")]
    public class BackgroundSoundService : Service
    {
       

        public class MyBinder : Binder
        {
            public BackgroundSoundService myService { get; set; }
        }
        public bool IsServiceBusy = false;

        /// <summary>
        /// Its subscribers are dropped in OnTaskRemoved.
        /// </summary>
        public event EventHandler<int> MPlayerTimeUpdate;
        public override void OnCreate()
        {
            base.OnCreate();
        }
        public override Android.OS.IBinder OnBind(Intent intent)
        {
           
            return null;
        }
      
        /// <summary>
        /// Public and shared by every command: InitFlage replaces it with a new player, and
        /// CloseFlage releases the current one.
        /// </summary>
        public MediaPlayer Mplayer;
        /// <summary>
        /// Holds the view type of the latest command as an int and is overwritten on every intent.
        /// </summary>
        int lastViewType;
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A sticky service that the system recreates gets a null intent: there is no command
            // to run, and it waits for the next one.
            if (intent == null)
            {
                return StartCommandResult.Sticky;
            }
            // A missing PLAYER_FLAGS extra is read as PlayFlage, and a missing ACTION_TYPE as
            // NotificationOpening.
            ActionView Actionview = (ActionView)intent.GetIntExtra("PLAYER_FLAGS", (int)ActionView.PlayFlage);
            ActionType Actiontype = (ActionType)intent.GetIntExtra("ACTION_TYPE", (int)ActionType.NotificationOpening);
            // This is null when the extra is absent; only the InitFlage, UpdateFlag and
            // UpdateAndPlayFlag paths open it as an asset.
            string uri = intent.GetStringExtra("PLAYER_URI");
            // MusicAction puts its t as PLAYER_SEEKTO_MS; intents without it, such as the
            // notification's, leave t at the integer value of ActionView.PlayFlage.
            int t = intent.GetIntExtra("PLAYER_SEEKTO_MS", (int)ActionView.PlayFlage);
            // A missing VIEW_TYPE counts as HomeScreen, which is the one view type whose sound
            // loops in MyPlayer.
            ViewType view = (ViewType)intent.GetIntExtra("VIEW_TYPE", (int)ViewType.HomeScreen);
           ActionSource Actionsource = (ActionSource)intent.GetIntExtra("ACTION_SOURCE", (int)ActionSource.UI);
            lastViewType =(int) view;

            if (Actionsource == ActionSource.Notification)
            {
                switch (Actiontype)
                {
                    case ActionType.NotificationClosing:
                        {
                            
                            // StopForeground runs only when the page side last held the sound.
                            // MactionSource is then set to Notification, so a second closing
                            // intent skips it.
                            if (App.currentStatus.MactionSource == ActionSource.UI)
                            {
                                StopForeground(true);
                            }
                            App.currentStatus.MactionSource = ActionSource.Notification;

                        }
                        break;
                    case ActionType.NotificationOpening:
                        {
                            // The start id doubles as the notification id. The notification offers
                            // a PauseFlage button.
                            StartForeground(startId, RelaxMeDude.Droid.Services.HelpingService.MusicNotification(ActionView.PauseFlage));

                            App.currentStatus.MactionSource = ActionSource.UI;
                        }
                        break;
                    case ActionType.NotificationOnGoing:
                        {
                            // Player errors from notification taps are written to the console and
                            // not passed on; the ClosingApp and UIOnGoing paths have no such
                            // catch.
                            try
                            {

                                MyPlayer(Actionview, uri, t, Actionsource, view);

                            }
                            catch (Exception er)
                            {
                                Console.WriteLine(er);
                            }
                        }
                        break;
                }

            }
            else
            {
                switch (Actiontype)
                {


                    case ActionType.ClosingApp:
                        {
                            // The notification offers the opposite of the requested action: a page
                            // PauseFlage shows a PlayFlage button, anything else shows PauseFlage.
                            if (Actionview == ActionView.PauseFlage)
                                StartForeground(startId, RelaxMeDude.Droid.Services.HelpingService.MusicNotification(ActionView.PlayFlage));
                            else
                                StartForeground(startId, RelaxMeDude.Droid.Services.HelpingService.MusicNotification(ActionView.PauseFlage));
                            // The page hands the sound to the notification, as NotificationOpening does.
                            App.currentStatus.MactionSource = ActionSource.UI;

                            MyPlayer(Actionview, uri, t, Actionsource, view);

                        }

                        break;
                    case ActionType.UIOnGoing:
                        {

                            // With the page in front, the notification is removed before the
                            // player acts.
                            StopForeground(true);
                            MyPlayer(Actionview, uri, t, Actionsource, view);

                            break;
                        }
                    case ActionType.OpeningApp:
                        {
                            // OpeningApp leaves both the player and the foreground state as they
                            // are.
                            break;
                        }
                       
                     
                }
            }
           
            // Every handled command returns Sticky, which is why a recreated service can get the
            // null intent checked above.
            return StartCommandResult.Sticky;
        }
        /// <summary>
        /// Only InitFlage, UpdateFlag and UpdateAndPlayFlag apply islooping. For example, a
        /// HomeScreen view with UpdateAndPlayFlag makes the new sound loop, while a PlayFlage or
        /// PauseFlage leaves looping as it was.
        /// </summary>
        public void MyPlayer(ActionView actionView, string uri, int seekToMs,ActionSource Actionsource,ViewType viewType)
        {
            bool islooping = viewType == ViewType.HomeScreen;

            switch (actionView)
            {
                case ActionView.InitFlage:
                    {
                        // Every other case uses Mplayer, so an InitFlage has to arrive before PlayFlage,
                        // PauseFlage, StopFlage, SeekToFlage, CloseFlage, UpdateFlag or UpdateAndPlayFlag.
                        Mplayer = new MediaPlayer();

                        // The handler has an empty body, and the service takes no action when a
                        // sound ends.
                        Mplayer.Completion += Mplayer_Completion;
                       
                        // From Android O (API 26) on, usage and content type are set through
                        // AudioAttributes; older versions select the music stream instead.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                        {
                            AudioAttributes audioAttributes = new AudioAttributes.Builder()
                              .SetUsage(AudioUsageKind.Media)
                              .SetContentType(AudioContentType.Music)
                              .Build();
                            Mplayer.SetAudioAttributes(audioAttributes);
                        }
                        else
                        {
                            Mplayer.SetAudioStreamType(Stream.Music);
                        }
                        // uri is a path inside the app's assets. The file descriptor, offset and
                        // length locate that asset within the package, and the descriptor is
                        // closed once the data source is set.
                        var afd = Assets.OpenFd(uri);
                        Mplayer.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                        afd.Close();

                        // Prepare is synchronous and returns only when the player is ready, so
                        // Start can follow at once.
                        Mplayer.Prepare();
                        Mplayer.Looping = islooping;
                        Mplayer.Start();
                        
                        break;
                    }
                case ActionView.PlayFlage:
                    {
                        Mplayer.Start();
                    }
                    break;
                case ActionView.PauseFlage:
                    {
                        Mplayer.Pause();
                    }
                    break;
                case ActionView.StopFlage:
                    {
                        Mplayer.Stop();
                       
                    }
                    break;
                case ActionView.SeekToFlage:
                    {
                        // seekToMs is in milliseconds and comes from the PLAYER_SEEKTO_MS extra.
                        Mplayer.SeekTo(seekToMs);
                    }
                    break;
                // After Release the player cannot be reused, so an InitFlage is needed to build a new
                // one; StopSelf then leads to OnDestroy, which resets the App flags.
                case ActionView.CloseFlage:
                    {
                        Mplayer.Stop();
                        Mplayer.Reset();
                        Mplayer.Release();
                        StopSelf();
                    }
                    break;
                // UpdateFlag reloads the asset and prepares it without starting, so the next PlayFlage
                // plays from the beginning.
                case ActionView.UpdateFlag:
                    {
                        // Stop then Reset returns the player to its idle state, the only state in
                        // which SetDataSource may be called.
                        Mplayer.Stop();
                        Mplayer.Reset();
                        var afd2 = Assets.OpenFd(uri);
                        Mplayer.SetDataSource(afd2.FileDescriptor, afd2.StartOffset, afd2.Length);
                        Mplayer.Looping = islooping;
                        afd2.Close();
                        Mplayer.Prepare();
                        break;
                    }
                // UpdateAndPlayFlag swaps in the given asset and starts it at once, reusing the same player
                // instance.
                case ActionView.UpdateAndPlayFlag:
                    {
                        Mplayer.Stop();
                        Mplayer.Reset();
                        var afd2 = Assets.OpenFd(uri);
                        Mplayer.SetDataSource(afd2.FileDescriptor, afd2.StartOffset, afd2.Length);
                        Mplayer.Looping =islooping;
                        afd2.Close();
                        Mplayer.Prepare();
                        Mplayer.Start();
                        break;
                    }
            }
        }

        /// <summary>
        /// For a looping sound MediaPlayer does not raise Completion, so this handler only sees
        /// sounds from non-HomeScreen views.
        /// </summary>
        private void Mplayer_Completion(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs when the app's task is removed from recents. If the App flags say nothing is
        /// playing, the service ends; otherwise it keeps running so the sound continues.
        /// </summary>
        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
            MPlayerTimeUpdate = null;

            App.IsMinimized = false;
            if (!App.IsPlaying)
            {
                StopSelf();
            }
        }
        public override bool OnUnbind(Intent intent)
        {
            return base.OnUnbind(intent);
        }
        public override void OnDestroy()
        {
            // KilledBoth marks that neither the page nor the notification holds the sound after
            // the service ends.
            App.currentStatus.MactionSource = ActionSource.KilledBoth;
            App.IsMinimized = false;
            App.IsPlaying = false;

            base.OnDestroy();
        }

        public override bool StopService(Intent name)
        {
            return base.StopService(name);
        }
        /// <summary>
        /// A Handler bound to the given looper, keeping a reference to the service. HandleMessage
        /// only defers to the base class, so messages sent to it cause no action here.
        /// </summary>
        public class Updater : global::Android.OS.Handler
        {

            public global::Android.Media.MediaPlayer Mplayer;
            private BackgroundSoundService Mycontext;

            public Updater(global::Android.OS.Looper looper, BackgroundSoundService context) : base(looper)
            {
                Mycontext = context;
            }

            public override void HandleMessage(Android.OS.Message msg)
            {
                base.HandleMessage(msg);
            }
        }
    }


    /// <summary>
    /// Each member that needs a context uses MainActivity.Instance, so that static has to be set
    /// before any of them are called.
    /// </summary>
    public class Dep : RelaxMeDude2.Interfaces.IService
    {
        public string GetPath()
        {
            // Returns the root of the device's external storage as an absolute path.
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }
        /// <summary>
        /// The caller receives an open asset stream and is responsible for disposing it.
        /// </summary>
        public System.IO.Stream GetFileStreamFromAsset(string path)
        {
            return MainActivity.Instance.Assets.Open(path);
        }
        public List<KeyValuePair<string, object>> GetRingTunes()
        {
            Android.Media.RingtoneManager ringtone = new Android.Media.RingtoneManager(MainActivity.Instance);
            // Limits the cursor to alarm tones, so ringtones and notification sounds are not
            // listed.
            ringtone.SetType(RingtoneType.Alarm);
            var cur = ringtone.Cursor;
            List<KeyValuePair<string, object>> tones = new List<KeyValuePair<string, object>>();
            while (cur.MoveToNext())
            {
              
                // The tone title becomes the key and the tone's own uri the value, so two tones
                // with the same title give two entries with equal keys.
                tones.Add(new KeyValuePair<string, object>(cur.GetString(cur.GetColumnIndex(Android.Provider.MediaStore.MediaColumns.Title)), ringtone.GetRingtoneUri(cur.Position)));
                
            }
            return tones;
        }

        /// <summary>
        /// Each call builds a fresh intent. StartService creates the service if needed and delivers
        /// the intent to OnStartCommand of the single running instance. The extra names here must
        /// match those read there.
        /// </summary>
        public void MusicAction(ActionView Action, string uri, int t, ActionType Actiontype, ActionSource source,ViewType viewType)
        {

            
          
            Intent intent = new Intent(MainActivity.Instance, typeof(BackgroundSoundService));
            intent.PutExtra("PLAYER_FLAGS", (int)Action);
            intent.PutExtra("ACTION_TYPE", (int)Actiontype);
            intent.PutExtra("PLAYER_URI", uri);
            intent.PutExtra("PLAYER_SEEKTO_MS", t);
            intent.PutExtra("ACTION_SOURCE", (int)source);
            intent.PutExtra("VIEW_TYPE", (int)viewType);
            MainActivity.Instance.StartService(intent);
        }


        public void ShareText(string text)
        {
            Intent sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.PutExtra(Intent.ExtraText, text);
            sendIntent.SetType("text/plain");
            // Wraps the send intent in a system chooser titled "Share With", so the user picks the
            // target app.
            Intent chooser = Intent.CreateChooser(sendIntent, "Share With");
            chooser.SetFlags(ActivityFlags.ClearTop);
            // SetFlags replaces rather than adds to the flags, so the chooser starts with NewTask
            // alone.
            chooser.SetFlags(ActivityFlags.NewTask);
            MainActivity.Instance.StartActivity(chooser);
        }


        /// <summary>
        /// The body is empty, so a call here shows nothing.
        /// </summary>
        public void ShowAdd()
        {
        }


        /// <summary>
        /// The body is empty, so a call here loads nothing.
        /// </summary>
        public void LoadNewAd()
        {
        }
    }
}
