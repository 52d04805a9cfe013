// Stand-in of Android.Animation for the Android host stand-in: an object animator sets the animated
// property to its final value when its duration has passed on the UI loop.
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Animation
{
    public interface ITimeInterpolator { }

    public class ObjectAnimator : Java.Lang.Object
    {
        readonly object target;
        readonly string property;
        readonly object[] values;
        long duration = 300;

        ObjectAnimator(object target, string property, object[] values) { this.target = target; this.property = property; this.values = values; }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values) => new ObjectAnimator(target, propertyName, values.Cast<object>().ToArray());

        public ObjectAnimator SetDuration(long duration) { this.duration = duration; return this; }

        public void SetInterpolator(ITimeInterpolator value) { }

        public void Start()
        {
            if (values.Length == 0)
                return;
            // "progress" -> the Progress property (Java's setProgress).
            var name = char.ToUpperInvariant(property[0]) + property.Substring(1);
            var setter = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)
                ?? throw new Java.Lang.IllegalArgumentException($"No property {property} on {target.GetType().Name}");
            Host.PostDelayed(() => setter.SetValue(target, values[values.Length - 1]), duration);
        }
    }
}
