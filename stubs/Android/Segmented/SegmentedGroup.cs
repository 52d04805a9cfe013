// Stand-in of the segmented-control bindings (Info.Hoang8f.Android.Segmented, AndroidSegmentedControl)
// for the Android host stand-in: a segmented group is a radio group that is drawn as segments.
using Android.Content;
using Android.Util;

namespace Info.Hoang8f.Android.Segmented
{
    public class SegmentedGroup : global::Android.Widget.RadioGroup
    {
        public SegmentedGroup(Context context) : base(context) { }
        public SegmentedGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

// The app names this namespace in a using line only.
namespace AndroidSegmentedControl.Droid { internal static class NamespaceMarker { } }
