// Stand-in of the Fabric/Crashlytics bindings (Bindings.FabricSdk, Bindings.CrashlyticsKit) for the
// Android host stand-in: the keys, user and logged exceptions are kept in memory; nothing is sent.
using System.Collections.Generic;
using Android.Content;

namespace Bindings.FabricSdk
{
    public abstract class Kit : Java.Lang.Object { }

    public class Fabric : Java.Lang.Object
    {
        Fabric(IList<Kit> kits) { Kits = kits; }

        /// <summary>The kits the app started with.</summary>
        public IList<Kit> Kits { get; }

        public static Fabric With(Context context, params Kit[] kits) => new Fabric(kits);
    }
}

namespace Bindings.CrashlyticsKit
{
    public class Crashlytics : Bindings.FabricSdk.Kit
    {
        static readonly Dictionary<string, string> keys = new Dictionary<string, string>();
        static readonly List<Java.Lang.Throwable> exceptions = new List<Java.Lang.Throwable>();

        public Crashlytics() { }

        public static string UserIdentifier { get; private set; }
        public static string UserName { get; private set; }
        public static string UserEmail { get; private set; }

        public static void SetString(string key, string value) { lock (keys) keys[key] = value; }
        public static void LogException(Java.Lang.Throwable throwable) { lock (keys) exceptions.Add(throwable); }
        public static void SetUserIdentifier(string identifier) => UserIdentifier = identifier;
        public static void SetUserName(string name) => UserName = name;
        public static void SetUserEmail(string email) => UserEmail = email;
    }
}
