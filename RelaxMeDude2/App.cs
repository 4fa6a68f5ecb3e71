using RelaxMeDude2.Data;
using RelaxMeDude2.Models;
using RelaxMeDude2.Views;
using Xamarin.Forms;

namespace RelaxMeDude
{
    /// <summary>
    /// The Forms application. Its statics carry the playback state between the pages and the
    /// platform's sound service.
    /// </summary>
    public class App : Application
    {
        public static bool IsPlaying;
        public static bool IsMinimized;
        public static CurrentStatus currentStatus;
        public static double ScreenHeight;
        public static double ScreenWidth;
        public static string PackageName;

        public App()
        {
            // First run: the content lists come from the seed data, one key at a time.
            if (SeedData.Fill(Properties))
            {
                SavePropertiesAsync();
            }
            MainPage = new NavigationPage(new HomePage());
        }
    }
}
