// Part of the Android host stand-in, for runs: the phone's location setting.
namespace Android.Devices
{
    public static class LocationHost
    {
        /// <summary>Whether location is on (the GPS and network providers enabled); true unless a run turns it off.</summary>
        public static bool On { get; set; } = true;

        public static void Reset() { On = true; }
    }
}
