// Stand-in of Android.Content.ISharedPreferences and Android.Preferences.PreferenceManager for the
// Android host stand-in: each preferences file is a JSON file in Host.DataDir/shared_prefs, so values
// last between starts of the app on the same data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.App;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    public abstract partial class Context
    {
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);
    }

    /// <summary>One preferences file: its values in memory, written whole on each commit.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            foreach (var entry in JsonNode.Parse(File.ReadAllText(path)).AsObject())
            {
                var type = (string)entry.Value["type"];
                var value = entry.Value["value"];
                values[entry.Key] = type switch
                {
                    "boolean" => value.GetValue<bool>(),
                    "int" => value.GetValue<int>(),
                    "long" => value.GetValue<long>(),
                    "float" => value.GetValue<float>(),
                    _ => (object)value.GetValue<string>(),
                };
            }
        }

        internal static SharedPreferences Open(string name)
        {
            var path = Path.Combine(Host.DataDir, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs))
                    open[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var value))
                    return defValue;
                return value is T typed ? typed : throw new Java.Lang.ClassCastException($"{value.GetType().Name} cannot be cast to {typeof(T).Name}");
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);

        void Apply(Dictionary<string, object> changes, bool clear)
        {
            lock (values)
            {
                if (clear)
                    values.Clear();
                foreach (var change in changes)
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                var json = new JsonObject();
                foreach (var entry in values)
                    json[entry.Key] = new JsonObject
                    {
                        ["type"] = entry.Value switch { bool _ => "boolean", int _ => "int", long _ => "long", float _ => "float", _ => "string" },
                        ["value"] = entry.Value switch { bool b => JsonValue.Create(b), int i => JsonValue.Create(i), long l => JsonValue.Create(l), float f => JsonValue.Create(f), _ => JsonValue.Create((string)entry.Value) },
                    };
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public bool Commit()
            {
                prefs.Apply(changes, clear);
                changes.Clear();
                clear = false;
                // Gives true for every write that doesn't throw, where Android's commit gives
                // false when the write to storage fails.
                return true;
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>The file "&lt;package&gt;_preferences", as on a phone.</summary>
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
    }
}
