// Stand-in of Android.Resource and Android.Manifest for the Android host stand-in: the framework's
// resource ids and permission names the code uses, with their real values.
using System.Reflection;

namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }

        public sealed class Style
        {
            public const int TextAppearanceLarge = 16973890;
            public const int TextAppearanceMedium = 16973892;
            public const int TextAppearanceSmall = 16973894;
        }

        /// <summary>The id of a framework resource ("@android:id/home"), or 0.</summary>
        internal static int Lookup(string kind, string name)
        {
            var nested = typeof(Resource).GetNestedType(Android.Content.Res.ResourceTable.Kind(kind));
            var pascal = string.Concat(System.Array.ConvertAll(name.Split('_', '.'), p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
            return nested?.GetField(pascal, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is int id ? id : 0;
        }
    }

    public sealed partial class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
