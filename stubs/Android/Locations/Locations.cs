// Stand-in of Android.Locations for the Android host stand-in: with location on (LocationHost), the
// GPS and network providers are enabled.
using System.Collections.Generic;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        LocationManager() { }

        public static string GpsProvider => "gps";
        public static string NetworkProvider => "network";

        public IList<string> GetProviders(bool enabledOnly) =>
            enabledOnly && !Android.Devices.LocationHost.On ? new List<string> { "passive" } : new List<string> { "passive", GpsProvider, NetworkProvider };
    }
}
