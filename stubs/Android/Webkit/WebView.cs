// Stand-in of Android.Webkit for the Android host stand-in: the web view type the code names.
using Android.Content;
using Android.Util;

namespace Android.Webkit
{
    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
