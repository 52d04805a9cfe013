// Stand-in of Android.App.Activity and Application for the Android host stand-in: the lifecycle the
// host runs, for-result starts, permissions (the user grants them when asked) and the content view.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public partial class Activity : ContextThemeWrapper
    {
        internal Activity caller;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;

        public Activity() { }

        public virtual Intent Intent { get; set; }

        /// <summary>The activity that started this one for a result (null otherwise).</summary>
        public ComponentName CallingActivity => caller == null ? null : new ComponentName(caller.GetType());

        public bool IsTaskRoot => Host.BackStack.Count > 0 && Host.BackStack[0] == this;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public bool IsResumed { get; private set; }

        /// <summary>The root of the views set by SetContentView.</summary>
        public View ContentView { get; private set; }

        public virtual View CurrentFocus { get; internal set; }

        public virtual Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void OnBackPressed() => Finish();

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public virtual void SetContentView(View view)
        {
            ContentView = view;
            view?.Attach(this);
        }

        public virtual T FindViewById<T>(int id) where T : View => ContentView == null ? null : Decor.FindViewById<T>(id);

        public View FindViewById(int id) => FindViewById<View>(id);

        public virtual void Finish()
        {
            IsFinishing = true;
            Host.Finish(this);
        }

        public void FinishAffinity()
        {
            foreach (var activity in Host.BackStack)
                activity.Finish();
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(intent, this, requestCode);

        /// <summary>Runs at once on the UI thread, else posts to it.</summary>
        public void RunOnUiThread(Action action)
        {
            if (System.Environment.CurrentManagedThreadId == Host.UiThreadId)
                action();
            else
                Host.Post(action);
        }

        /// <summary>The user grants the permissions: the result comes back on the UI loop.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Every permission asked for is granted at once and reported as Permission.Granted. On
            // Android the user is asked and may refuse, and a refusal comes back as
            // Permission.Denied.
            Host.GrantedPermissions?.UnionWith(permissions);
            var grants = Array.ConvertAll(permissions, _ => Permission.Granted);
            Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, grants));
        }

        internal void PerformCreate(Bundle savedInstanceState = null)
        {
            OnCreate(savedInstanceState);
            AfterCreate();
            OnStart();
            PerformResume();
        }

        partial void AfterCreate();

        internal void PerformResume()
        {
            IsResumed = true;
            OnResume();
        }

        internal void PerformRestart()
        {
            OnRestart();
            OnStart();
            PerformResume();
        }

        internal void PerformPause()
        {
            if (!IsResumed)
                return;
            IsResumed = false;
            OnPause();
        }

        internal void PerformStop() { if (!IsResumed) OnStop(); }

        internal void PerformDestroy()
        {
            if (IsDestroyed)
                return;
            IsDestroyed = true;
            OnDestroy();
            ResetReceivers(this);
        }

        internal void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);

        internal void PerformActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);
    }

    public class Application : ContextWrapper
    {
        internal static Context context;

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The running app's Application, set by the host before OnCreate.</summary>
        public static Context Context => context;

        public virtual void OnCreate() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);
    }

    /// <summary>
    /// Handles the intent started for it on a worker thread; as on a phone, OnCreate runs on the UI
    /// thread and OnDestroy is posted to it once OnHandleIntent has returned.
    /// </summary>
    public abstract class IntentService : Service
    {
        protected IntentService() { }
        protected abstract void OnHandleIntent(Intent intent);
        public override IBinder OnBind(Intent intent) => null;

        internal System.Threading.Tasks.Task Handle(Intent intent)
        {
            OnCreate();
            return System.Threading.Tasks.Task.Run(() =>
            {
                try { OnHandleIntent(intent); }
                finally { Host.Post(OnDestroy); }
            });
        }
    }
}
