/*
 * Runs when the launcher opens the app. App's static screen size and package name are filled
 * before LoadApplication, so they are set by the time App is built.
 */
using Android.App;
using Android.OS;
using RelaxMeDude2.Interfaces;
using Xamarin.Forms;

namespace RelaxMeDude.Droid
{
    /// <summary>
    /// The Android start: sets up Forms and its platform service, then loads the app.
    /// </summary>
    [Activity(Label = "RelaxMeDude", Icon = "@drawable/Icon", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static MainActivity Instance;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set first, so code that reaches the activity through this static field during
            // start-up finds it.
            Instance = this;
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            DependencyService.Register<IService, Dep>();
            var metrics = Resources.DisplayMetrics;
            // Pixels divided by density give density-independent units; for example, 1080 / 2.625
            // is about 411.4 wide.
            App.ScreenWidth = metrics.WidthPixels / metrics.Density;
            App.ScreenHeight = metrics.HeightPixels / metrics.Density;
            App.PackageName = PackageName;
            LoadApplication(new App());
        }
    }
}
