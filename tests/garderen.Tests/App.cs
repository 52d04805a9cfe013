using System;
using System.Reflection;
using Android.App;
using Android.Views;
using garderen.Domain;
using garderen.Helpers;
using garderen.Network;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace garderen.Tests
{
    /// <summary>Starts the app through the host stand-in as a new process would.</summary>
    internal static class App
    {
        public static Activity Start(string serverUrl = null, Action beforeLaunch = null, string dataDir = null, Type activity = null)
        {
            ResetProcessState();
            return Host.Start(typeof(garderen.Droid.Application), activity ?? typeof(ECGLiveCapture.StartActivity), dataDir, () =>
            {
                if (serverUrl != null)
                    PreferenceHelper.Instance.SetString(PreferenceHelper.KEY_SERVER_URL, serverUrl);
                beforeLaunch?.Invoke();
            });
        }

        public static string Text(int id) => Android.App.Application.Context.GetString(id);

        /// <summary>Starts the app, opens the login screen as the app does, and signs in there.</summary>
        public static void SignInFromLogin(string serverUrl, string username, string password)
        {
            Start(serverUrl);
            garderen.Droid.Helpers.UIHelper.ShowLoginActivity(Host.Current);
            Host.RunUntilIdle();
            SignIn(username, password);
        }

        /// <summary>Types the credentials on the login screen shown and taps Login.</summary>
        public static void SignIn(string username, string password)
        {
            View<Android.Widget.EditText>(garderen.Droid.Resource.Id.login_username).Text = username;
            View<Android.Widget.EditText>(garderen.Droid.Resource.Id.login_password).Text = password;
            Tap(garderen.Droid.Resource.Id.login_button);
        }

        public static T View<T>(int id) where T : View => Host.Current.FindViewById<T>(id);

        public static void Tap(int id)
        {
            View<View>(id).PerformClick();
            Host.RunUntilIdle();
        }

        /// <summary>Touches the view down and up, as a finger does.</summary>
        public static void Touch(View view)
        {
            foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, 0, 0, MetaKeyStates.None));
            Host.RunUntilIdle();
        }

        /// <summary>Static state lives as long as the process: a new start clears it.</summary>
        static void ResetProcessState()
        {
            SharedData.Ranges.Clear();
            SharedData.MeasurementCategories.Clear();
            SharedData.MeasurementTypes.Clear();
            UserHelper.CurrentUser = null;
            UserHelper.CurrentDoctor = null;
            Services.ResetTokens();
            foreach (var assembly in new[] { typeof(UserHelper).Assembly, typeof(garderen.Droid.Application).Assembly })
                foreach (var type in assembly.GetTypes())
                    type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
        }
    }
}
