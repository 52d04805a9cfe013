// Stand-in of Android.Content.Context, ContextWrapper, BroadcastReceiver and IntentFilter for the
// Android host stand-in. Partial: other files of the stand-in add the members their areas need.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        protected Context() { }
        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const string AudioService = "audio";
        public const string BluetoothService = "bluetooth";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string UsbService = "usb";

        // Service name -> the stand-in manager type; one manager of each for the whole app.
        static readonly Dictionary<string, string> serviceTypes = new Dictionary<string, string>
        {
            [AudioService] = "Android.Media.AudioManager",
            [BluetoothService] = "Android.Bluetooth.BluetoothManager",
            [ConnectivityService] = "Android.Net.ConnectivityManager",
            [InputMethodService] = "Android.Views.InputMethods.InputMethodManager",
            [LocationService] = "Android.Locations.LocationManager",
            [NotificationService] = "Android.App.NotificationManager",
            [PowerService] = "Android.OS.PowerManager",
            [UsbService] = "Android.Hardware.Usb.UsbManager",
        };
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service) && serviceTypes.TryGetValue(name, out var typeName))
                {
                    var type = typeof(Context).Assembly.GetType(typeName, true);
                    services[name] = service = (Java.Lang.Object)Activator.CreateInstance(type, true);
                }
                return service;
            }
        }

        public virtual string PackageName => Host.PackageName;

        public virtual string GetString(int resId) => Resources.GetString(resId);

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;

        public virtual void StartActivity(Intent intent) => Host.StartActivity(intent, this as Activity, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual ComponentName StartService(Intent service)
        {
            Host.StartService(service, this);
            // This stub always returns null. Android returns the ComponentName of the service it
            // started, and null only when no such service exists.
            return null;
        }

        // Registered receivers with the context that registered each, in registration order.
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Owner)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
                lock (receivers)
                    receivers.Add((receiver, filter, this));
            // A sticky broadcast (the battery state) is answered at once.
            return filter.Actions.Select(Host.StickyIntent).FirstOrDefault(i => i != null);
        }

        /// <summary>A new process starts with no receivers; a destroyed activity's receivers go with it.</summary>
        internal static void ResetReceivers(Context owner = null) { lock (receivers) receivers.RemoveAll(r => owner == null || r.Owner == owner); }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            // Receivers are chosen here by action alone. Android's IntentFilter matching also
            // checks categories, data and type.
            lock (receivers)
                targets = receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var receiver in targets)
                Host.Post(() => receiver.OnReceive(this, intent));
        }
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter(string action) { Actions.Add(action); }
        public void AddAction(string action) => Actions.Add(action);
    }

    public class ComponentName : Java.Lang.Object
    {
        internal ComponentName(Type type) { ClassName = type.FullName; }
        public string ClassName { get; }
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}
