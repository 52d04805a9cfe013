// Stand-in of Android.Net for the Android host stand-in: Uri parsing as Android does it, and the
// connectivity manager, which reports the network state a run sets (Android.Devices.NetworkHost).
using System;
using System.Linq;

namespace Android.Net
{
    /// <summary>
    /// Splits a Uri string into scheme, authority and decoded path, and keeps the original text for
    /// ToString.
    /// </summary>
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
            int colon = text.IndexOf(':');
            int firstSeparator = text.IndexOfAny(new[] { '/', '?', '#' });
            if (colon > 0 && (firstSeparator < 0 || colon < firstSeparator))
                Scheme = text.Substring(0, colon);
            var rest = Scheme == null ? text : text.Substring(colon + 1);
            int hash = rest.IndexOf('#');
            if (hash >= 0) rest = rest.Substring(0, hash);
            if (Scheme != null && !rest.StartsWith("/"))
                return; // opaque: mailto:x, tel:x
            int query = rest.IndexOf('?');
            if (query >= 0) rest = rest.Substring(0, query);
            if (rest.StartsWith("//"))
            {
                int end = rest.IndexOf('/', 2);
                Authority = System.Uri.UnescapeDataString(end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2));
                if (Authority.Length == 0) Authority = null;
                rest = end < 0 ? "" : rest.Substring(end);
            }
            encodedPath = rest;
            Path = rest.Length == 0 ? null : System.Uri.UnescapeDataString(rest);
        }

        readonly string encodedPath;

        /// <summary>The decoded segments of the path.</summary>
        internal string[] PathSegments => (encodedPath ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToArray();

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public static Uri FromFile(Java.IO.File file) =>
            new Uri("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));

        public string Scheme { get; }
        public string Authority { get; }
        public string Path { get; }

        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }
        /// <summary>
        /// Always true in this stub, unlike Android, where IsConnected reports the network's
        /// current state; here offline shows only as a null ActiveNetworkInfo.
        /// </summary>
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        ConnectivityManager() { }

        /// <summary>The connected network, or null while the run keeps the phone offline.</summary>
        public NetworkInfo ActiveNetworkInfo => Android.Devices.NetworkHost.Online ? new NetworkInfo() : null;
    }
}
