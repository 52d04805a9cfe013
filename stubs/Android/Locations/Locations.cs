// Stand-in of Android.Locations for the Android host stand-in: location is on, with the GPS and
// network providers.
using System.Collections.Generic;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        LocationManager() { }

        public static string GpsProvider => "gps";
        public static string NetworkProvider => "network";

        public IList<string> GetProviders(bool enabledOnly) => new List<string> { "passive", GpsProvider, NetworkProvider };
    }
}
