// Stand-in of Android.Content.Intent for the Android host stand-in: an action or a component
// type, data, and extras.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, GrantReadUriPermission = 1 }

    public partial class Intent : Java.Lang.Object
    {
        readonly Android.OS.Bundle extras = new Android.OS.Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public static string ActionBatteryChanged => "android.intent.action.BATTERY_CHANGED";
        public static string ActionGetContent => "android.intent.action.GET_CONTENT";
        public static string ActionMediaScannerScanFile => "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public static string ActionView => "android.intent.action.VIEW";
        public static string CategoryLauncher => "android.intent.category.LAUNCHER";
        public static string ExtraText => "android.intent.extra.TEXT";

        /// <summary>The activity or service class this intent names, if any.</summary>
        public Type ComponentType { get; private set; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();

        public Intent SetClass(Context packageContext, Type type) { ComponentType = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent PutExtra(string name, string value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, long value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { extras.Put(name, value); return this; }

        public string GetStringExtra(string name) => extras.Get(name) as string;
        public int GetIntExtra(string name, int defaultValue) => extras.Get(name) is int i ? i : defaultValue;
        /// <summary>
        /// An int extra is widened to long here. Android's getLongExtra returns the default when
        /// the stored value is an int.
        /// </summary>
        public long GetLongExtra(string name, long defaultValue) => extras.Get(name) is long l ? l : extras.Get(name) is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.Get(name) is bool b ? b : defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => extras.Get(name) as Java.Lang.Object;

        /// <summary>
        /// This stub returns the target itself, and the title is dropped. Android returns a new
        /// ACTION_CHOOSER intent that carries the target and the title as extras.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => target;
    }
}
