// Stand-in of Android.Util for the Android host stand-in: display metrics, dimension conversion,
// Base64 as Android encodes it, and the attribute set handed to inflated views' constructors.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    /// <summary>
    /// Display metrics, dimension scaling, Base64 coding and the attribute list of a layout
    /// element.
    /// </summary>
    public enum DisplayMetricsDensity { Xxhigh = 480 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics() { }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }

        public void SetTo(DisplayMetrics o)
        {
            WidthPixels = o.WidthPixels;
            HeightPixels = o.HeightPixels;
            Density = o.Density;
            DensityDpi = o.DensityDpi;
        }
    }

    public enum ComplexUnitType { Px = 0, Dip = 1 }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }

    [Flags]
    public enum Base64Flags { Default = 0, NoPadding = 1, NoWrap = 2 }

    public static class Base64
    {
        public static byte[] Decode(string str, Base64Flags flags)
        {
            // The flags are ignored, and '-' and '_' are always read as URL-safe Base64. Android
            // rejects them unless the URL_SAFE flag is given.
            var text = str.Replace("\n", "").Replace("\r", "").Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        /// <summary>Default flags wrap the text at 76 characters with a newline after each line, as Android does.</summary>
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            var text = Convert.ToBase64String(input);
            if (flags.HasFlag(Base64Flags.NoPadding))
                text = text.TrimEnd('=');
            if (flags.HasFlag(Base64Flags.NoWrap) || text.Length == 0)
                return text;
            var wrapped = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i += 76)
                wrapped.Append(text, i, Math.Min(76, text.Length - i)).Append('\n');
            return wrapped.ToString();
        }
    }

    /// <summary>The attributes of a view's element in its layout XML.</summary>
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly List<(string Namespace, string Name, string Value)> attributes = new List<(string, string, string)>();

        internal XmlAttributeSet(System.Xml.Linq.XElement element)
        {
            foreach (var a in element.Attributes())
                if (!a.IsNamespaceDeclaration)
                    attributes.Add((a.Name.NamespaceName, a.Name.LocalName, a.Value));
        }

        public string GetAttributeValue(string namespaceUri, string name) =>
            attributes.Find(a => a.Name == name && (namespaceUri == null || a.Namespace == namespaceUri)).Value;
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message) { }
    }
}
