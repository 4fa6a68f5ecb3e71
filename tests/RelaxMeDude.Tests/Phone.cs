using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Android.Media;
using Android.OS;
using Application = Xamarin.Forms.Application;
using Environment = System.Environment;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using RelaxMeDude;
using RelaxMeDude.Droid;
using RelaxMeDude2.Views;
using Xunit;
using Xamarin.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RelaxMeDude.Tests
{
    /// <summary>
    /// Starts the app as the host program does: MainActivity on a fresh stand-in device, with
    /// fresh App statics and the seed content served by a content host on a free local port.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "relax-test-" + Guid.NewGuid().ToString("N"));
        public readonly string Content;
        public readonly int Port;
        public HomePage Home;
        ContentHost host;

        /// <summary>
        /// edit may change the content lists (by key) before the app reads them.
        /// </summary>
        public Phone(Action<Dictionary<string, object>> edit = null, int bytesPerSecond = 0)
        {
            Content = Path.Combine(AppContext.BaseDirectory, "content");
            Port = FreePort();
            host = new ContentHost(Content, Port, bytesPerSecond);
            Environment.SetEnvironmentVariable("ANDROID_STANDIN_DIR", Folder);
            InAppBillingImplementation.GrantedProducts.Clear();
            var properties = new Dictionary<string, object>();
            RelaxMeDude2.Data.SeedData.Fill(properties);
            foreach (var key in properties.Keys.ToList())
            {
                if (properties[key] is string s)
                {
                    properties[key] = s.Replace("localhost:5085", "localhost:" + Port);
                }
            }
            edit?.Invoke(properties);
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(properties));
            Restart();
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Starts the app in a new process on the same device.
        /// </summary>
        public void Restart()
        {
            App.IsPlaying = App.IsMinimized = MainPage.IsInited = HomePage.NeedToreloadPage = false;
            App.currentStatus = null;
            StandInDevice.Launch<MainActivity>();
            Home = (HomePage)((NavigationPage)Application.Current.MainPage).CurrentPage;
            Assert.True(Run(() => Home.Mstory != null));
        }

        string StorePath => Path.Combine(StandInDevice.AppFolder(""), "PropertyStore.json");

        /// <summary>
        /// The content list saved under key, as the app last wrote it to the device.
        /// </summary>
        public JArray Saved(string key)
        {
            return JArray.Parse((string)JObject.Parse(File.ReadAllText(StorePath))[key]);
        }

        public bool SavedFlag(string key)
        {
            return (bool)JObject.Parse(File.ReadAllText(StorePath))[key];
        }

        /// <summary>
        /// Edits one content list as the app would find it at its next start.
        /// </summary>
        public static void Edit(Dictionary<string, object> properties, string key, Action<JObject> change)
        {
            var list = JArray.Parse((string)properties[key]);
            foreach (JObject item in list)
            {
                change(item);
            }
            properties[key] = list.ToString(Formatting.None);
        }

        public MediaPlayer Player => StandInDevice.Service<BackgroundSoundService>()?.Mplayer;

        public Page Top => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

        public bool Run(Func<bool> done, int ms = 10000)
        {
            return Looper.MainLooper.RunUntil(done, ms);
        }

        public void Wait(int ms)
        {
            Looper.MainLooper.RunFor(ms);
        }

        public static IEnumerable<T> All<T>(Element root) where T : Element
        {
            if (root is T t)
            {
                yield return t;
            }
            foreach (var child in root.LogicalChildren)
            {
                foreach (var found in All<T>(child))
                {
                    yield return found;
                }
            }
        }

        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            return All<T>(root).First(x => match == null || match(x));
        }

        public static bool Shows(ImageButton button, string file)
        {
            return (button.Source as FileImageSource)?.File == file;
        }

        /// <summary>
        /// Taps a bottom tab by its StyleId.
        /// </summary>
        public void Tab(string id)
        {
            Find<ImageButton>(Home.MainMenu, b => b.StyleId == id).SendClicked();
            Wait(100);
        }

        public void Dispose()
        {
            // Work that the app queued on the pool, such as the subscription re-check that a page
            // starts when it appears, runs while this device and app are still the current ones,
            // so it cannot relock the next app's content or write into its store.
            SpinWait.SpinUntil(() => ThreadPool.PendingWorkItemCount == 0, 10000);
            Wait(100);
            host.Dispose();
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
