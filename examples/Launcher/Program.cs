// The host's part, and no more: writes the server URL given as argument into the app's setting,
// starts the app through the Android host stand-in, prints the screen it shows, and ends.
using System;
using System.IO;
using Android.App;
using Android.Views;
using Android.Widget;
using garderen.Helpers;

namespace Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "garderen");
            var activity = Host.Start(typeof(garderen.Droid.Application), typeof(ECGLiveCapture.StartActivity), dataDir, () =>
            {
                if (args.Length > 0)
                    PreferenceHelper.Instance.SetString(PreferenceHelper.KEY_SERVER_URL, args[0]);
            });
            Host.RunFor(1000);
            activity = Host.Current;
            Console.WriteLine(activity.GetType().FullName);
            Print(activity.ContentView, "  ");
            Host.Stop();
            return 0;
        }

        static void Print(View view, string indent)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            if (view is TextView text && !string.IsNullOrEmpty(text.Text))
                Console.WriteLine(indent + text.Text);
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Print(group.GetChildAt(i), indent);
        }
    }
}
