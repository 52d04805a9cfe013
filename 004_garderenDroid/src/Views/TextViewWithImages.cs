/*
 * Renders inline image markers in a TextView. Every SetText call wraps the text in a spannable,
 * finds markers of the form "[img src=name/]", and covers each one with an ImageSpan of the
 * drawable resource with that name. The marker characters stay in the text, but the span draws the
 * image in their place.
 */
using System;


using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Java.Util.Regex;

namespace garderen.Droid.Views
{
    public class TextViewWithImages : TextView
    {
        public TextViewWithImages(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public TextViewWithImages(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextViewWithImages(Context context) : base(context)
        {
        }

        public TextViewWithImages(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void SetText(ICharSequence text, BufferType type)
        {
            var spannable = GetTextWithImages(Context, text, 0);
            // Whatever buffer type the caller asks for, the text is stored as Spannable so the
            // image spans persist.
            base.SetText(spannable, BufferType.Spannable);
        }

        private static bool AddImages(Context context, ISpannable spannable, float height)
        {
            // \Q...\E quotes the brackets literally, and group 1 lazily captures the resource name
            // of letters, digits and underscores.
            var refImg = Pattern.Compile(@"\Q[img src=\E([a-zA-Z0-9_]+?)\Q/]\E");
            var hasChanges = false;

            var matcher = refImg.Matcher(spannable);

            while (matcher.Find())
            {
                // ImageSpans lying fully inside the match are removed so they can be replaced; a
                // span reaching outside the match leaves this marker without a new image.
                var set = true;
                var imageSpans = spannable.GetSpans(matcher.Start(), matcher.End(), Class.FromType(typeof(ImageSpan)));
                foreach (ImageSpan span in imageSpans)
                {
                    var s = spannable.GetSpanStart(span);
                    var e = spannable.GetSpanEnd(span);
                    if (s >= matcher.Start() && e <= matcher.End())
                    {
                        spannable.RemoveSpan(span);
                    }
                    else
                    {
                        set = false;
                        break;
                    }
                }
                var resname = spannable.SubSequence(matcher.Start(1), matcher.End(1)).ToString().Trim();
                // The name is resolved as a drawable in the app's own package.
                var id = context.Resources.GetIdentifier(resname, "drawable", context.PackageName);

                var drawable = context.Resources.GetDrawable(id);

                var imgBitmap = BitmapFactory.DecodeResource(context.Resources, id);
                // Bounds are set to the bitmap's pixel size, so the image is drawn at its decoded
                // size whatever the text size is.
                drawable.SetBounds(0, 0, imgBitmap.Width, imgBitmap.Height);
                if (set)
                {
                    hasChanges = true;
                    spannable.SetSpan(new ImageSpan(drawable), matcher.Start(), matcher.End(),
                        SpanTypes.ExclusiveExclusive);
                }

            }
            return hasChanges;
        }

        private static ISpannable GetTextWithImages(Context context, ICharSequence text, float height)
        {
            var spannable = SpannableFactory.Instance.NewSpannable(text);
            // The change flag returned by AddImages is ignored, and the spannable is returned
            // either way.
            AddImages(context, spannable, height);
            return spannable;
        }
    }
}
