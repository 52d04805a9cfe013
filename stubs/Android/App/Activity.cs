// Stand-in of Android.App.Activity for the Android host stand-in.
using System;
using Android.Content;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Activity() { }
        protected Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
