// Part of the Android host stand-in, for runs: the phone's network state and airplane mode.
namespace Android.Devices
{
    public static class NetworkHost
    {
        /// <summary>Whether a network is connected (ConnectivityManager.ActiveNetworkInfo); true unless a run sets it offline.</summary>
        public static bool Online { get; set; } = true;

        /// <summary>The airplane-mode setting (Settings.Global/System AirplaneModeOn).</summary>
        public static bool AirplaneMode
        {
            get => Android.Provider.Settings.Global.GetInt(null, Android.Provider.Settings.Global.AirplaneModeOn, 0) != 0;
            set => Android.Provider.Settings.Put(Android.Provider.Settings.Global.AirplaneModeOn, value ? 1 : 0);
        }

        public static void Reset() { Online = true; AirplaneMode = false; }
    }
}
