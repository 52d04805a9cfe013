/*
 * Answers connectivity questions using Android system services reached through the application
 * context. IsOnline checks the active network, and IsOnAirMode reads the airplane-mode setting
 * from the settings table that matches the device's API level.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using garderen.Interfaces;
using garderen.Helpers;

using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Dependency
{
    //https://developer.android.com/training/monitoring-device-state/connectivity-status-type
    public class NetworkService : INetworkService
	{
        /// <summary>
        /// The application context is returned as object to match the interface, and callers cast
        /// it back to Context.
        /// </summary>
        public object GetContext()
        {
            Logger.Info("Enter");
            return Application.Context;
        }

        public bool IsOnline()
        {
            Logger.Info("Enter");
            Context context = GetContext() as Context;

            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;

            // With no active network the result is false rather than an error.
            bool online = activeNetworkInfo != null && activeNetworkInfo.IsConnected;
            Logger.Info("Online: {0}", online);

            return online;
        }

        public bool IsOnAirMode()
        {
            Logger.Info("Enter");
            Context context = GetContext() as Context;

            // Below API 17 the setting lives in the system settings table, and from 17 on in the
            // global table. A missing setting reads as 0, meaning off.
            if ((int)Build.VERSION.SdkInt < 17)
                return Settings.System.GetInt(context.ContentResolver, Settings.System.AirplaneModeOn, 0) != 0;
            else
                return Settings.Global.GetInt(context.ContentResolver, Settings.Global.AirplaneModeOn, 0) != 0;
        }
    }
}
