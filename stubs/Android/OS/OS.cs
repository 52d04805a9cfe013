// Stand-in of Android.OS for the Android host stand-in: bundles, the UI handler, build facts,
// storage folders (under the app's data folder), battery and power.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void PutString(string key, string value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public bool GetBoolean(string key) => values.TryGetValue(key, out var v) && v is bool b && b;
        public long GetLong(string key) => values.TryGetValue(key, out var v) && v is long l ? l : 0L;
        public IList<string> GetStringArrayList(string key) => values.TryGetValue(key, out var v) ? v as IList<string> : null;
        internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        internal void Put(string key, object value) => values[key] = value;
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts to the host's one UI loop.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored and every handler posts to the host's UI loop; on Android a
        /// handler runs on its looper's thread, and the no-argument one needs a looper on the
        /// calling thread.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action) { Host.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Host.PostDelayed(action, delayMillis); return true; }
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always 28 in this stub, whatever the host runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)28;
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";
        public static string DirectoryPictures => "Pictures";

        /// <summary>The shared storage: a folder under the app's data folder, with the public Download and Pictures folders a phone has.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(Host.DataDir, "storage");
                Directory.CreateDirectory(Path.Combine(path, DirectoryDownloads));
                Directory.CreateDirectory(Path.Combine(path, DirectoryPictures));
                return new Java.IO.File(path);
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = Path.Combine(ExternalStorageDirectory.AbsolutePath, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public enum BatteryPlugged { Ac = 1, Usb = 2, Wireless = 4 }

    public class BatteryManager : Java.Lang.Object
    {
        public static string ExtraLevel => "level";
        public static string ExtraScale => "scale";
        public static string ExtraPlugged => "plugged";
    }

    public enum WakeLockFlags { Full = 26 }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }

        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock();

        public class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }
            /// <summary>
            /// A plain flag here; Android's wake lock is reference counted by default, so each
            /// Acquire needs its own Release.
            /// </summary>
            public void Acquire() => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }

    public interface IBinder { }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path) { FileDescriptor = new Java.IO.FileDescriptor(path); }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        public void Close() { }
    }
}
