// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init gives
// Forms its platform services on the main looper and a properties store in the app's private
// folder; FormsAppCompatActivity shows the app's pages and sends them Appearing and Disappearing
// as Android's lifecycle and the modal stack change. Alerts are answered as a tap on their button.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool subscribed;

        public static List<string> Alerts { get; } = new List<string>();
        public static List<string> Links { get; } = new List<string>();

        public static void Init(Context activity, Bundle bundle)
        {
            Alerts.Clear();
            Links.Clear();
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertyStore>();
            if (!subscribed)
            {
                subscribed = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, alert) =>
                {
                    Console.WriteLine("Alert: " + alert.Title + ": " + alert.Message + " [" + alert.Cancel + "]");
                    lock (Alerts)
                    {
                        Alerts.Add(alert.Title + ": " + alert.Message);
                    }
                    // Each alert is answered at once with false, as a tap on its cancel button,
                    // rather than waiting for the user as the real platform does.
                    alert.SetResult(false);
                });
            }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        /// <summary>
        /// Application.Properties as JSON in the app's private folder.
        /// </summary>
        class PropertyStore : IDeserializer
        {
            static string FilePath => Path.Combine(StandInDevice.AppFolder(""), "PropertyStore.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null;
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
                return Task.CompletedTask;
            }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                Looper.MainLooper.Post(action);
            }

            public Ticker CreateTicker()
            {
                return new LooperTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public void OpenUriAction(Uri uri)
            {
                // The link is only printed and kept in Links; nothing opens it, unlike the real
                // platform, which hands the uri to another app.
                Console.WriteLine("Open link: " + uri);
                Links.Add(uri.ToString());
            }

            /// <summary>
            /// These members throw here, so code that reaches them, such as Device.StartTimer,
            /// fails under this stub though it works on a device.
            /// </summary>
            public string GetHash(string input) => throw new NotImplementedException();
            public string GetMD5Hash(string input) => throw new NotImplementedException();
            public Color GetNamedColor(string name) => throw new NotImplementedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotImplementedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotImplementedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotImplementedException();
            public void QuitApplication() => throw new NotImplementedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotImplementedException();
        }

        /// <summary>
        /// Signals animations on the main thread about 60 times a second.
        /// </summary>
        class LooperTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool paused;

        Page TopPage => application.MainPage.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.ModalPushed += (s, e) =>
            {
                var stack = application.MainPage.Navigation.ModalStack;
                (stack.Count > 1 ? stack[stack.Count - 2] : application.MainPage).SendDisappearing();
                Show(e.Modal);
            };
            application.ModalPopped += (s, e) =>
            {
                e.Modal.SendDisappearing();
                Show(TopPage);
            };
            application.SendStart();
            Show(application.MainPage);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                paused = false;
                application.SendResume();
                Show(TopPage);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            TopPage.SendDisappearing();
            application.SendSleep();
        }

        void Show(Page page)
        {
            EnablePlatform(page);
            var metrics = Resources.DisplayMetrics;
            page.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
            Console.WriteLine("Page appearing: " + (page is NavigationPage nav ? nav.CurrentPage : page).GetType().Name);
            page.SendAppearing();
        }

        static void EnablePlatform(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
            }
            foreach (var child in element.LogicalChildren)
            {
                EnablePlatform(child);
            }
        }
    }
}
