// Stand-in of the Android host: starts the app, keeps the activity back stack, and runs the one UI
// loop that RunOnUiThread, Handler.Post and awaits in activities post to; it recreates an activity as
// after a configuration change. Runs and tests drive it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;

namespace Android.App
{
    public static class Host
    {
        static readonly List<Activity> stack = new List<Activity>();
        static UiLoop loop;

        /// <summary>The app's folder of private data: preferences, files, storage folders.</summary>
        public static string DataDir { get; private set; }

        /// <summary>The folder that holds the app's Resources/ (layouts, values, menus).</summary>
        public static string ResourcesDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The folder that holds the app's Assets/.</summary>
        public static string AssetsDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        public static Application Application { get; private set; }

        /// <summary>The app's generated resource class (Resource.Layout, .Id, .String ...).</summary>
        public static Type ResourceClass { get; private set; }

        public static string PackageName { get; set; } = "garderen.Droid";

        public static IReadOnlyList<Activity> BackStack => stack.ToList();

        public static Activity Current => stack.LastOrDefault();

        /// <summary>
        /// The runtime permissions the user has granted; null (the default) when all are. A run sets
        /// an empty set to have each one granted only when the app asks for it.
        /// </summary>
        public static HashSet<string> GrantedPermissions { get; set; }

        /// <summary>Dialogs, toasts, snackbars and notifications shown, oldest first.</summary>
        public static List<object> Shown { get; } = new List<object>();

        internal static int UiThreadId => loop?.ThreadId ?? -1;

        /// <summary>
        /// Creates the Application subclass, sets Application.Context, calls OnCreate, then starts the
        /// launcher activity. The calling thread becomes the UI thread. A new data folder is made
        /// unless one is named. beforeLaunch runs after Application.OnCreate, before the launcher
        /// starts (a run writes its settings there).
        /// </summary>
        public static Activity Start(Type applicationType, Type launcherActivity, string dataDir = null, Action beforeLaunch = null)
        {
            Stop();
            Context.ResetReceivers();
            Android.Devices.UsbHost.Reset();
            Android.Devices.BluetoothHost.Reset();
            Android.Devices.NetworkHost.Reset();
            Android.Devices.BarcodeScanner.Reset();
            Android.Devices.MediaApps.Reset();
            Android.Devices.LocationHost.Reset();
            GrantedPermissions = null;
            // A phone always has a battery state: full and unplugged until a run sets another.
            SetSticky(new Intent(Intent.ActionBatteryChanged).PutExtra(Android.OS.BatteryManager.ExtraLevel, 100)
                .PutExtra(Android.OS.BatteryManager.ExtraScale, 100).PutExtra(Android.OS.BatteryManager.ExtraPlugged, 0));
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "android-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            loop = new UiLoop();
            SynchronizationContext.SetSynchronizationContext(loop);
            ReadManifest();
            ResourceClass = applicationType.Assembly.GetType(applicationType.Namespace + ".Resource")
                ?? applicationType.Assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource");
            Application = (Application)Activator.CreateInstance(applicationType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
            Application.context = Application;
            Application.OnCreate();
            beforeLaunch?.Invoke();
            StartActivity(new Intent(Application, launcherActivity), null, -1);
            RunUntilIdle();
            return Current;
        }

        /// <summary>The package name comes from the app's manifest, copied beside the program.</summary>
        static void ReadManifest()
        {
            var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (File.Exists(manifest))
                PackageName = System.Xml.Linq.XDocument.Load(manifest).Root?.Attribute("package")?.Value ?? PackageName;
        }

        /// <summary>Prepares the host without starting the app (for a run that starts it later).</summary>
        public static void Stop()
        {
            foreach (var activity in stack.ToArray().Reverse())
                activity.PerformDestroy();
            stack.Clear();
            Shown.Clear();
            Application = null;
        }

        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.ComponentType ?? Android.Devices.BarcodeScanner.Answers(intent) ?? Android.Devices.MediaApps.Answers(intent) ?? Android.Devices.BluetoothHost.Answers(intent) ?? throw new ActivityNotFoundException("No activity for " + intent.Action);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (requestCode >= 0 && caller != null)
            {
                activity.caller = caller;
                activity.requestCode = requestCode;
            }
            Post(() =>
            {
                var below = Current;
                below?.PerformPause();
                stack.Add(activity);
                activity.PerformCreate();
                below?.PerformStop();
            });
        }

        /// <summary>
        /// Recreates the current activity as the system does after a configuration change that it
        /// does not handle itself: the activity saves its state and is destroyed, and a new one for
        /// the same intent is created with that state.
        /// </summary>
        public static Activity Recreate()
        {
            var old = Current;
            var state = new Android.OS.Bundle();
            old.PerformPause();
            old.PerformSaveInstanceState(state);
            old.PerformStop();
            old.PerformDestroy();
            var activity = (Activity)Activator.CreateInstance(old.GetType());
            activity.Intent = old.Intent;
            activity.caller = old.caller;
            activity.requestCode = old.requestCode;
            stack[stack.Count - 1] = activity;
            activity.PerformCreate(state);
            RunUntilIdle();
            return activity;
        }

        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                if (!stack.Contains(activity))
                    return;
                bool wasTop = Current == activity;
                if (wasTop)
                    activity.PerformPause();
                stack.Remove(activity);
                if (activity.caller != null && stack.Contains(activity.caller))
                    activity.caller.PerformActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
                if (wasTop)
                    Current?.PerformRestart();
                activity.PerformStop();
                activity.PerformDestroy();
            });
        }

        /// <summary>Runs fn on the UI loop (at once when already on it).</summary>
        public static void Post(Action action) => loop.Post(_ => action(), null);

        public static void PostDelayed(Action action, long delayMillis) => loop.PostDelayed(action, delayMillis);

        /// <summary>Runs the UI loop until nothing is queued that is due.</summary>
        public static void RunUntilIdle() => loop.RunUntilIdle();

        /// <summary>Runs the UI loop until the condition holds; false after the time-out.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMillis = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                loop.RunUntilIdle();
                if (condition())
                    return true;
                if (watch.ElapsedMilliseconds > timeoutMillis)
                    return false;
                loop.WaitForWork(20);
            }
        }

        /// <summary>Runs the UI loop for the given time (delayed posts and timers come due).</summary>
        public static void RunFor(int millis)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < millis)
            {
                loop.RunUntilIdle();
                loop.WaitForWork(10);
            }
        }

        /// <summary>The last shown item of a kind (a dialog, toast, snackbar, notification).</summary>
        public static T Last<T>() where T : class => Shown.OfType<T>().LastOrDefault();

        internal static void Show(object item) { lock (Shown) Shown.Add(item); }

        static readonly Dictionary<string, Intent> sticky = new Dictionary<string, Intent>();

        /// <summary>Sets the last broadcast of an action that a receiver gets when it registers (the battery state).</summary>
        public static void SetSticky(Intent intent) { lock (sticky) sticky[intent.Action] = intent; }

        internal static Intent StickyIntent(string action) { lock (sticky) return sticky.TryGetValue(action, out var i) ? i : null; }

        /// <summary>Runs an IntentService for the intent, as Context.StartService does.</summary>
        internal static void StartService(Intent intent, Context context)
        {
            var service = (Service)Activator.CreateInstance(intent.ComponentType);
            if (service is IntentService intentService)
                intentService.Handle(intent);
            else
                service.OnCreate();
        }

        sealed class UiLoop : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            readonly List<(long Due, Action Action)> delayed = new List<(long, Action)>();
            readonly Stopwatch clock = Stopwatch.StartNew();
            public readonly int ThreadId = Environment.CurrentManagedThreadId;

            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == ThreadId)
                    d(state);
                else
                    using (var done = new ManualResetEventSlim())
                    {
                        queue.Add(() => { try { d(state); } finally { done.Set(); } });
                        done.Wait();
                    }
            }

            public override SynchronizationContext CreateCopy() => this;

            public void PostDelayed(Action action, long delayMillis)
            {
                lock (delayed)
                    delayed.Add((clock.ElapsedMilliseconds + delayMillis, action));
                queue.Add(() => { });
            }

            public void RunUntilIdle()
            {
                SetSynchronizationContext(this);
                while (true)
                {
                    MoveDueDelayed();
                    if (!queue.TryTake(out var action))
                        return;
                    action();
                }
            }

            public void WaitForWork(int millis)
            {
                if (queue.TryTake(out var action, millis))
                    action();
            }

            void MoveDueDelayed()
            {
                lock (delayed)
                {
                    var now = clock.ElapsedMilliseconds;
                    foreach (var item in delayed.Where(d => d.Due <= now).OrderBy(d => d.Due).ToList())
                    {
                        delayed.Remove(item);
                        queue.Add(item.Action);
                    }
                }
            }
        }
    }
}
