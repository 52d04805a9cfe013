// Stand-in of Android.Content.Context for the Android host stand-in.
using System;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        protected Context() { }
        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public interface IDialogInterface { }
}
