// Stand-in of Android.Graphics.Drawables for the Android host stand-in: drawables keep their bounds,
// colour filter, colour or bitmap; nothing is drawn.
namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; private set; } = new Rect(0, 0, 0, 0);
        internal (Color Color, PorterDuff.Mode Mode)? ColorFilter { get; private set; }

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = (color, mode);
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }
}
