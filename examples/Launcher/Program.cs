// The host's part, and no more: writes the server URL given as argument into the app's setting,
// starts the app through the Android host stand-in, prints the screen it shows, and ends. A second
// argument names the activity to start (a class of the app's assemblies), as a phone starts any
// activity it is told to; without it, the launcher activity starts.
using System;
using System.IO;
using System.Linq;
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
            var start = args.Length > 1
                ? new[] { typeof(ECGLiveCapture.StartActivity).Assembly, typeof(garderen.Droid.Application).Assembly }.Select(a => a.GetType(args[1])).FirstOrDefault(t => t != null)
                : typeof(ECGLiveCapture.StartActivity);
            if (start == null)
            {
                Console.Error.WriteLine("No activity " + args[1]);
                return 1;
            }
            var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "garderen");
            var activity = Host.Start(typeof(garderen.Droid.Application), start, dataDir, () =>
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
