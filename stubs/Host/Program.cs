// Stand-in for the Android OS around the app: starts the content host, launches MainActivity as
// the launcher would and runs the main thread, while the stand-ins print what the device shows
// and plays. When standard input ends or Enter is pressed, the Home key sends the app to the
// background; the main loop settles and the host stops.
using System;
using System.IO;
using System.Threading;
using Android.App;
using Android.OS;
using RelaxMeDude.Droid;

namespace Host
{
    static class Program
    {
        static volatile bool homePressed;

        static void Main()
        {
            using (new ContentHost(Path.Combine(AppContext.BaseDirectory, "content"), 5085))
            {
                Console.WriteLine("Launching MainActivity");
                StandInDevice.Launch<MainActivity>();
                new Thread(() =>
                {
                    Console.ReadLine();
                    homePressed = true;
                }) { IsBackground = true }.Start();
                Looper.MainLooper.RunUntil(() => homePressed, int.MaxValue);
                Console.WriteLine("Home key: the app goes to the background");
                StandInDevice.Background();
                Looper.MainLooper.RunFor(1000);
                Console.WriteLine("Notifications on the device: " + StandInDevice.Notifications.Posted.Count);
            }
            System.Environment.Exit(0);
        }
    }
}
