using Android.Graphics;

namespace garderen.Droid
{
    /// <summary>
    ///     Helpers for resizing bitmaps
    /// </summary>
    public static class BitmapHelper
    {
        /// <summary>
        ///     Loads and resizes a bitmap
        /// </summary>
        /// <param name="fileName">File name of the image</param>
        /// <param name="width">New width</param>
        /// <param name="height">New height</param>
        public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
        {
            // First we get the the dimensions of the file on disk
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};
            // With InJustDecodeBounds set, this call only fills OutWidth and OutHeight and returns
            // no pixels.
            BitmapFactory.DecodeFile(fileName, options);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            var outHeight = options.OutHeight;
            var outWidth = options.OutWidth;
            var inSampleSize = 1;

            if (outHeight > height || outWidth > width)
            {
                // The sample size is an integer ratio, for example 4000x3000 into 1000x1000 gives
                // 3000 / 1000 = 3; BitmapFactory treats values below 1 as 1.
                inSampleSize = outWidth > outHeight
                    ? outHeight / height
                    : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            // Cleared so the second decode returns real pixel data using the sample size.
            options.InJustDecodeBounds = false;
            var resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            return resizedBitmap;
        }
    }
}
