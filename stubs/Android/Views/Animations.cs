// Stand-in of Android.Views.Animations and Android.Views.InputMethods for the Android host
// stand-in: animations are read from the app's Resources/anim/<name>.xml (their duration) and do not
// move anything; the soft keyboard has nothing to hide.
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views.Animations
{
    public interface IInterpolator : Android.Animation.ITimeInterpolator { }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public DecelerateInterpolator() { }
    }

    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id)
        {
            var root = XDocument.Load(ResourceTable.File("anim", id)).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return new Animation { Duration = long.TryParse((string)root.Attribute(android + "duration"), out var d) ? d : 0 };
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, NotAlways = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        /// <summary>There is no soft keyboard on the host: nothing is shown, so nothing is hidden.</summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
