// Stand-in of Android.Content.Res for the Android host stand-in: strings, integers, colours and
// arrays from the app's Resources/values*/*.xml, ids by name from its Resource class, a portrait
// phone display, the configuration (locale, orientation) and the app's Assets folder.
using System;
using System.IO;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1 }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        Resources() { }

        /// <summary>The app's resources: every context shares them.</summary>
        public static Resources Instance { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3f, DensityDpi = DisplayMetricsDensity.Xxhigh };

        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            if (config != null && config != Configuration)
            {
                Configuration.Locale = config.Locale;
                Configuration.Orientation = config.Orientation;
            }
            if (metrics != null && metrics != DisplayMetrics)
                DisplayMetrics.SetTo(metrics);
        }

        public string GetString(int id) => ResourceTable.Unescape(ResourceTable.ValueOrThrow("string", id).Value);

        public int GetInteger(int id) => int.Parse(ResourceTable.Text(ResourceTable.ValueOrThrow("integer", id).Value.Trim()), System.Globalization.CultureInfo.InvariantCulture);

        public Color GetColor(int id) => new Color(ResourceTable.Color(ResourceTable.ValueOrThrow("color", id).Value));

        /// <summary>A colour's drawable for a colour id, else a blank drawable standing for the named image.</summary>
        public Drawable GetDrawable(int id)
        {
            if (ResourceTable.Name("color", id) != null)
                return new ColorDrawable(GetColor(id));
            ResourceTable.NameOrThrow("drawable", id);
            return new ColorDrawable(Color.Transparent);
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name))
                return 0;
            // "type/name" and "package:type/name" forms name the type themselves.
            var colon = name.IndexOf(':');
            if (colon >= 0)
                name = name.Substring(colon + 1);
            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                defType = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            return defType == null ? 0 : ResourceTable.Id(defType, name);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string name) : base(name) { }
        }
    }

    /// <summary>Opens files of the app's Assets folder.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }

        public Stream Open(string fileName)
        {
            var path = System.IO.Path.Combine(Host.AssetsDir, fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }
    }
}
