// Stand-in of Android.Provider for the Android host stand-in: the settings a run sets (airplane
// mode), media store and documents-contract names, as Android spells them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Provider
{
    public sealed class Settings
    {
        Settings() { }

        public static string ActionLocationSourceSettings => "android.settings.LOCATION_SOURCE_SETTINGS";

        // One table of device settings, name -> integer value.
        static readonly Dictionary<string, int> values = new Dictionary<string, int>();

        /// <summary>
        /// Global and System read one shared table here, so a value put under a name shows in both,
        /// and the ContentResolver argument is ignored; on Android they are separate tables.
        /// </summary>
        internal static void Put(string name, int value) { lock (values) values[name] = value; }
        static int Get(string name, int def) { lock (values) return values.TryGetValue(name, out var v) ? v : def; }

        public sealed class Global
        {
            Global() { }
            public static string AirplaneModeOn => "airplane_mode_on";
            public static int GetInt(ContentResolver cr, string name, int def) => Get(name, def);
        }

        public sealed class System
        {
            System() { }
            public static string AirplaneModeOn => "airplane_mode_on";
            public static int GetInt(ContentResolver cr, string name, int def) => Get(name, def);
        }
    }

    public sealed class MediaStore
    {
        MediaStore() { }
        public static string ActionImageCapture => "android.media.action.IMAGE_CAPTURE";
        public static string ExtraOutput => "output";

        public sealed class Images
        {
            Images() { }
            public sealed class Media { Media() { } public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media"); }
        }

        public sealed class Video
        {
            Video() { }
            public sealed class Media { Media() { } public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media"); }
        }

        public sealed class Audio
        {
            Audio() { }
            public sealed class Media { Media() { } public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media"); }
        }
    }

    /// <summary>A document Uri is content://authority/document/id (or .../tree/x/document/id).</summary>
    public sealed class DocumentsContract
    {
        DocumentsContract() { }

        static string[] Segments(Android.Net.Uri uri) => uri.PathSegments;

        public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
        {
            if (uri == null || uri.Scheme != "content" || uri.Authority == null) return false;
            var s = Segments(uri);
            return (s.Length == 2 && s[0] == "document") || (s.Length == 4 && s[0] == "tree" && s[2] == "document");
        }

        public static string GetDocumentId(Android.Net.Uri documentUri)
        {
            var s = Segments(documentUri);
            int at = Array.IndexOf(s, "document");
            return at >= 0 && at + 1 < s.Length ? s[at + 1] : throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
        }
    }
}
