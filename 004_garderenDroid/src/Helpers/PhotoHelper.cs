/*
 * Turns gallery picks and camera captures into upright bitmaps at most 512 pixels on a side, and
 * converts bitmaps to and from Base64 JPEG text. Both result paths decode in two passes. A
 * bounds-only decode feeds CalculateInSampleSize, a sampled decode follows, and
 * ScaleBitmapToMaxSize trims whatever is still over the limit. ImageOrientationValidator then
 * reads the EXIF orientation from a file path and rotates to match. Gallery results therefore
 * resolve a path through DocumentHelper even when the pixels are read through a content
 * descriptor. Smaller helpers create timestamped JPEG files in the public Pictures folder and size
 * bitmaps for display.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.IO;
using Java.Nio;
using garderen.Helpers;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace garderen.Droid.Helpers
{
    public class PhotoHelper
    {
        /// <summary>
        /// CreateTempFile puts random digits between the prefix and the .jpg suffix and creates the
        /// empty file on disk. Two calls within the same second therefore still get distinct names
        /// of the form garderen_&lt;timestamp&gt;_&lt;digits&gt;.jpg.
        /// </summary>
        public static File CreateImageFile()
        {
            String imageFileName = "garderen_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_";

            File storageDir = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures);

            File image = File.CreateTempFile(
                imageFileName,          /* prefix */
                ".jpg",                 /* suffix */
                storageDir              /* directory */
            );

            return image;
        }

        // devuelve una Imagen Comprimida y Escalada en Base64
        public static string GetProfileImageString(Bitmap image, int maxW, int maxH)
        {
            // The limits are passed height first to match ScaleBitmapToMaxSize's parameter order.
            // An image already within both limits is encoded at its original size.
            image = ScaleBitmapToMaxSize(image, maxH, maxW);
            return BitmapToString(image);
        }

        // Convierte la Bitmap a un string en base64
        public static string BitmapToString(Bitmap bitmap)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                // JPEG at quality 50. Base64 Default flags wrap the output with line breaks, and
                // StringToBitmap decodes with the same flags.
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, ms);
                return Base64.EncodeToString(ms.ToArray(), Base64Flags.Default);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Bitmap to Base64 error");
                // Every failure is logged and replaced by UnsupportedEncodingException, so callers
                // see that type rather than the underlying exception.
                throw new UnsupportedEncodingException();
            }
        }

        // Convierte un string base64 en una Bitmap
        public static Bitmap StringToBitmap(string encodedString)
        {
            try
            {
                // Malformed Base64 throws and lands in the catch, which returns null. Bytes that
                // are not an image make DecodeByteArray return null as well.
                byte[] encodeByte = Base64.Decode(encodedString, Base64Flags.Default);
                return BitmapFactory.DecodeByteArray(encodeByte, 0, encodeByte.Length);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, string.Empty);
                return null;
            }
        }

        // devuelve una bitmap cuadrada escalada segun el factor
        public static Bitmap AdjustImage(Context context, Bitmap image, int vWidth, int vHeight, int factor)
        {
            // The larger view side divided by factor gives the edge of the square. For example, a
            // 1080x1920 view with factor 4 gives 480x480, whatever the image's aspect ratio. A
            // factor of 0 throws DivideByZeroException.
            int size = (vWidth > vHeight) ? (vWidth / factor) : (vHeight / factor);
            Bitmap scaledBitmap = Bitmap.CreateScaledBitmap(image, size, size, true);

            // Gives the bitmap the display's DPI as its density, so code that scales by density
            // treats it as matching this screen.
            scaledBitmap.Density = (int)context.Resources.DisplayMetrics.DensityDpi;

            return scaledBitmap;
        }

        // Escala la imagen a un maximo de pixeles de ancho y alto en caso de que la bitmap exceda el tamanio
        private static Bitmap ScaleBitmapToMaxSize(Bitmap bm, int maxHeight, int maxWidth)
        {
            Bitmap bitmap = bm;
            int width;
            int height;
            var h = bm.Height;
            var w = bm.Width;
            // When the image is within both limits, the same Bitmap instance the caller passed in
            // is returned unchanged.
            if ((h <= maxHeight) && (w <= maxWidth))
            {
                return bitmap;
            }

            // If either limit is zero or negative, an oversized image is returned at full size
            // rather than scaled.
            if (maxHeight > 0 && maxWidth > 0)
            {
                // The longer side is pinned to its own limit and the other side follows the aspect
                // ratio in integer math. For example, a bitmap 1000 wide and 750 high with 512/512
                // limits becomes 512 wide and 750*512/1000 = 384 high.
                if (h > w)
                {
                    height = maxHeight;
                    width = (w * height / h);
                }
                else
                {
                    width = maxWidth;
                    height = (h * width / w);
                }

                return ResizeBitmap(bm, height, width);
            }
            return bitmap;
        }

        private static Bitmap ResizeBitmap(Bitmap bm, int newHeight, int newWidth)
        {
            int width = bm.Width;
            int height = bm.Height;
            // Scale factors are computed per axis, so the result has exactly the requested size.
            // Aspect ratio is kept only because ScaleBitmapToMaxSize computed matching dimensions.
            float scaleWidth = ((float)newWidth) / width;
            float scaleHeight = ((float)newHeight) / height;
            // Creación de una matriz para manipulación de imagen
            Matrix matrix = new Matrix();
            matrix.PostScale(scaleWidth, scaleHeight);

            return Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix, false);
        }

        public static void SetBackgroundDrawable(ImageView imageView, Drawable drawable)
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 16)
            {
                imageView.Background = drawable;
            }
            else
            {
                imageView.Background = drawable;
            }
        }

        public static Bitmap ManageGalleryResult(Intent data, Activity activity)
        {
            Android.Net.Uri uri = data.Data;

            // The path is needed because the EXIF orientation is read from a file path, even on
            // SDK 19 and later where the pixels come through the content resolver.
            string path = GetPathFromPhoto(uri, activity);
            Bitmap bitMap;

            if ((int)Android.OS.Build.VERSION.SdkInt < 19)
            {
                // Para versiones menores de Kitkat
                bitMap = ManageGalleryResultSdkLower19(uri, activity);
            }
            else
            {
                // Para versiones de Kitkat en adelante
                bitMap = ManageGalleryResultSdkGreater19(uri, activity);

            }

            // Rotation is applied after decoding and downscaling, so it works on the small bitmap.
            return ImageOrientationValidator(bitMap, path);
        }

        public static Bitmap ManageCameraResult(string imagePath, Activity activity)
        {
            // The media-scan broadcast makes the captured file visible in the gallery. The file is
            // then decoded capped at 512x512 and rotated to match its EXIF tag.
            AddPhotoToGallery(activity, imagePath);
            Bitmap bitMap;
            bitMap = DecodeSampledBitmapFromPath(imagePath, 512, 512);
            return ImageOrientationValidator(bitMap, imagePath);
        }

        // Save a Picture in Gallery
        private static void AddPhotoToGallery(Activity activity, string photoPath)
        {
            //Guardar Foto en galeria
            Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
            File f = new File(photoPath);
            Uri contentUri = Uri.FromFile(f);
            mediaScanIntent.SetData(contentUri);
            activity.SendBroadcast(mediaScanIntent);
        }

        // Validate if image is correctly oriented
        private static Bitmap ImageOrientationValidator(Bitmap bitmap, string path)
        {
            Bitmap result;
            ExifInterface ei = new ExifInterface(path);
            // Reads the orientation tag from the file, with 1 as the value when the tag is absent.
            int orientation = ei.GetAttributeInt(ExifInterface.TagOrientation,
                    1);

            // Tag values 6, 3 and 8 map to 90, 180 and 270 degree rotations. Every other value,
            // including the default 1, takes the zero-degree path.
            switch (orientation)
            {
                case 6:
                    result = RotateImage(bitmap, 90);
                    break;
                case 3:
                    result = RotateImage(bitmap, 180);
                    break;
                case 8:
                    result = RotateImage(bitmap, 270);
                    break;
                default:
                    result = RotateImage(bitmap, 0);
                    break;
            }

            return result;
        }

        // Rotate the image to the required angle
        private static Bitmap RotateImage(Bitmap source, float angle)
        {
            Matrix matrix = new Matrix();
            matrix.PostRotate(angle);
            // Filtering is on so the rotated pixels are smoothed. For 90 and 270 degrees
            // CreateBitmap sizes the result to the rotated bounds, so width and height swap.
            return Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height,
                    matrix, true);
        }

        private static Bitmap ManageGalleryResultSdkLower19(Uri uri, Activity activity)
        {
            string path = GetPathFromPhoto(uri, activity);

            // Below SDK 19 the pixels are read straight from the resolved file path, capped at
            // 512x512.
            return DecodeSampledBitmapFromPath(path, 512, 512);
        }

        // Decode a bitmap setting the size
        private static Bitmap DecodeSampledBitmapFromPath(string path, int newHeight, int newWidth)
        {
            // cargar el bitmap de manera eficiente al size
            BitmapFactory.Options options = new BitmapFactory.Options();
            // The first pass only fills OutWidth and OutHeight without allocating pixels.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(path, options);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, newWidth, newHeight);
            // This must be reset before the second pass, or DecodeFile would again return no
            // bitmap.
            options.InJustDecodeBounds = false;

            // Start Decoding bitmap with newsize
            Bitmap bitmap = BitmapFactory.DecodeFile(path, options);

            // Scale to the max size in case the size of the picture is still too big after decoding
            return ScaleBitmapToMaxSize(bitmap, newHeight, newWidth);
        }

        private static Bitmap ManageGalleryResultSdkGreater19(Uri uri, Activity activity)
        {
            // Opens the content read-only. The finally block closes the descriptor even if
            // decoding throws, and the decoded bitmap does not need it afterwards.
            ParcelFileDescriptor parcelFileDescriptor = activity.ContentResolver.OpenFileDescriptor(uri, "r");
            Java.IO.FileDescriptor fileDescriptor = parcelFileDescriptor.FileDescriptor;

            Bitmap bitmap;
            try
            {
                bitmap = DecodeFromDescriptorAndResize(fileDescriptor, 512, 512);
            }
            finally
            {
                parcelFileDescriptor.Close();
            }

            return bitmap;
        }

        private static Bitmap DecodeFromDescriptorAndResize(Java.IO.FileDescriptor fileDescriptor, int newHeight, int newWidth)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // The same descriptor is decoded twice: first for bounds only, then for pixels at the
            // computed sample size.
            BitmapFactory.DecodeFileDescriptor(fileDescriptor, null, options);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, newWidth, newHeight);
            options.InJustDecodeBounds = false;

            // Start Decoding bitmap with newsize
            Bitmap bitmap = BitmapFactory.DecodeFileDescriptor(fileDescriptor, null, options);

            // Make Resize just in case image is still too big
            return ScaleBitmapToMaxSize(bitmap, newHeight, newWidth);
        }

        private static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // Images already within both limits keep sample size 1.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
                {
                    // Doubling stops as soon as either half-side divided by the factor is no
                    // longer above its limit. For 4000x3000 with 512x512, the halves 2000x1500
                    // pass at 1 and 2 and fail at 4. The result is 4, giving a decode near
                    // 1000x750, which ScaleBitmapToMaxSize then brings to 512x384.
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }

        // Gets the Path from an android uri address
        private static string GetPathFromPhoto(Uri uri, Activity activity)
        {

            // A null URI yields a null path.
            if (uri != null)
            {
                return DocumentHelper.GetPath(activity, uri);
            }

            return null;
        }
    }
}
