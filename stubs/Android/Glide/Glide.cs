// Stand-in of the Glide binding (Com.Bumptech.Glide) for the Android host stand-in: a load request
// sets a blank image of the requested size on the view, on the UI loop; nothing is fetched.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Com.Bumptech.Glide.Request.Target;

namespace Com.Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        Glide() { }

        public static RequestManager With(Context context) => new RequestManager();
        public static RequestManager With(Android.Support.V4.App.Fragment fragment) => new RequestManager();
    }

    public class RequestManager : Java.Lang.Object
    {
        internal RequestManager() { }

        public DrawableTypeRequest Load(string @string) => new DrawableTypeRequest(@string);
        public DrawableTypeRequest Load(Java.IO.File file) => new DrawableTypeRequest(file);
    }

    public class DrawableRequestBuilder : Java.Lang.Object
    {
        int width = -1, height = -1;

        internal DrawableRequestBuilder(Java.Lang.Object model) { Model = model; }
        internal DrawableRequestBuilder(string model) { Model = new Java.Lang.String(model); }

        internal Java.Lang.Object Model { get; }

        public DrawableRequestBuilder Override(int width, int height)
        {
            this.width = width;
            this.height = height;
            return this;
        }

        /// <summary>Sets a blank image of the override size (else the view's size) on the view.</summary>
        public ITarget Into(ImageView view)
        {
            var target = new ImageViewTarget(view);
            Host.Post(() =>
            {
                int w = width > 0 ? width : view.Width, h = height > 0 ? height : view.Height;
                if (w > 0 && h > 0)
                    view.SetImageBitmap(Bitmap.CreateBitmap(w, h, Bitmap.Config.Rgb565));
            });
            return target;
        }
    }

    public class DrawableTypeRequest : DrawableRequestBuilder
    {
        internal DrawableTypeRequest(Java.Lang.Object model) : base(model) { }
        internal DrawableTypeRequest(string model) : base(model) { }

        public DrawableRequestBuilder CenterCrop() => this;
    }

    sealed class ImageViewTarget : Java.Lang.Object, ITarget
    {
        internal ImageViewTarget(ImageView view) { View = view; }
        internal ImageView View { get; }
    }
}

namespace Com.Bumptech.Glide.Request.Target
{
    public interface ITarget { }
}

// Namespaces of the binding the app names in using lines only.
namespace Com.Bumptech.Glide.Request { internal static class NamespaceMarker { } }
namespace Com.Bumptech.Glide.Request.Animation { internal static class NamespaceMarker { } }
namespace Com.Bumptech.Glide.Load.Resource.Drawable { internal static class NamespaceMarker { } }
namespace Com.Bumptech.Glide.Load.Engine { internal static class NamespaceMarker { } }
