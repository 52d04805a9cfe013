// Stand-in of Android.Content.PM for the Android host stand-in: the one installed package is the app
// (version from its manifest beside the program), the host has USB host and Bluetooth LE, and only the
// app's own activities answer intents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Locale = 4, KeyboardHidden = 32, Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Unspecified = -1, Portrait = 1, ReversePortrait = 9 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, MatchDefaultOnly = 65536 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string DataDir { get; internal set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public ApplicationInfo ApplicationInfo { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager() { }

        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
        public const string FeatureUsbHost = "android.hardware.usb.host";

        static readonly HashSet<string> features = new HashSet<string> { FeatureBluetoothLe, FeatureUsbHost, "android.hardware.bluetooth" };

        /// <summary>
        /// The answer comes from a fixed set of Bluetooth, Bluetooth LE and USB host, so it never
        /// depends on the machine, unlike Android, where it follows the device's hardware.
        /// </summary>
        public bool HasSystemFeature(string name) => features.Contains(name);

        /// <summary>
        /// The flags are ignored, and without a manifest beside the program the version reads "1.0"
        /// and 1, where on Android both come from the installed package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Host.PackageName)
                throw new NameNotFoundException(packageName);
            var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = File.Exists(manifest) ? XDocument.Load(manifest).Root : null;
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)root?.Attribute(android + "versionName") ?? "1.0",
                VersionCode = (int?)root?.Attribute(android + "versionCode") ?? 1,
                ApplicationInfo = new ApplicationInfo { DataDir = Host.DataDir },
            };
        }

        /// <summary>Only the app is installed, so only it has a launch intent.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Host.PackageName || Host.Application == null)
                return null;
            var launcher = Host.Application.GetType().Assembly.GetTypes()
                .FirstOrDefault(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
            return launcher == null ? null : new Intent(Host.Application, launcher).AddCategory(Intent.CategoryLauncher);
        }

        /// <summary>Intents for the app's own activities resolve, and those the camera, gallery and viewer answer.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            intent.ComponentType != null || Android.Devices.MediaApps.Answers(intent) != null ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}
