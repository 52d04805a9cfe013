/*
 * Starts an external barcode scanner app, limited to CODE_39 in product mode, and waits for its
 * result. If no app handles the scan action, its store page is opened instead. The caller checks
 * TAX_CODE_SCANNER_REQUEST_CODE in its result handler and reads the scanned text with
 * GetTaxCodeFromIntent. InstallZXingApp downloads an installer package into the public Downloads
 * folder and passes it to PackageHelper.InstallApp.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using garderen.Helpers;
using garderen.Network;

namespace garderen.Droid.Helpers
{
    public static class BarcodeScannerHelper
    {
        #region Public constants

        /// <summary>
        /// Request code that callers compare in their result handler to recognise a scan result.
        /// </summary>
        public const int TAX_CODE_SCANNER_REQUEST_CODE = 1000;
        public const string ZXING_PACKAGE_NAME = "com.google.zxing.client.android";

        #endregion

        #region Private constants

        private const string ZXING_ACTION_SCAN = "com.google.zxing.client.android.SCAN";
        private const string ZXING_EXTRA_SCAN_MODE = "SCAN_MODE";
        private const string ZXING_EXTRA_SCAN_MODE_VALUE = "PRODUCT_MODE";
        private const string ZXING_EXTRA_SCAN_FORMATS = "SCAN_FORMATS";
        private const string ZXING_EXTRA_SCAN_FORMATS_VALUE = "CODE_39";

        private const string EXTRA_TAX_CODE_RESULT = "SCAN_RESULT";

        #endregion

        #region Public static methods

        /// <summary>
        /// The result is delivered to this activity's OnActivityResult.
        /// </summary>
        public static void ScanTaxCode(Activity activity)
        {
            Logger.Info("Enter");

            try
            {
                activity.StartActivityForResult(GetIntent(), TAX_CODE_SCANNER_REQUEST_CODE);
            }
            catch (ActivityNotFoundException)
            {
                // Thrown when no installed app handles the scan intent.
                PackageHelper.OpenInGooglePlay(activity, ZXING_PACKAGE_NAME);
            }
        }

        /// <summary>
        /// This overload starts the scan from the support fragment, so the result reaches that
        /// fragment's OnActivityResult. Its Context is used for the store fallback.
        /// </summary>
        public static void ScanTaxCode(Android.Support.V4.App.Fragment fragment)
        {
            Logger.Info("Enter");

            try
            {
                fragment.StartActivityForResult(GetIntent(), TAX_CODE_SCANNER_REQUEST_CODE);
            }
            catch (ActivityNotFoundException)
            {
                PackageHelper.OpenInGooglePlay(fragment.Context, ZXING_PACKAGE_NAME);
            }
        }

        /// <summary>
        /// Errors are caught and logged inside the method, because an async void method cannot pass
        /// exceptions back to a caller.
        /// </summary>
        static async void InstallZXingApp(Context context)
        {
            Logger.Info("Enter");

            try
            {
                var download_dir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                var filepath = string.Format("{0}/{1}", download_dir.Path, "zxing.apk");

                // Any existing copy of the package is deleted before the new download is written.
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }

                var fileBytes = await Services.DownloadFileFromUrl("http://downloads.example/livecapture/dev/zxing.apk");

                File.WriteAllBytes(filepath, fileBytes);

                PackageHelper.InstallApp(context, filepath);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");
            }
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// The extras limit the scan to CODE_39 in product mode.
        /// </summary>
        private static Intent GetIntent()
        {
            var intent = new Intent(ZXING_ACTION_SCAN);
            intent.PutExtra(ZXING_EXTRA_SCAN_MODE, ZXING_EXTRA_SCAN_MODE_VALUE);
            intent.PutExtra(ZXING_EXTRA_SCAN_FORMATS, ZXING_EXTRA_SCAN_FORMATS_VALUE);
            return intent;
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Returns null if the result intent has no SCAN_RESULT extra.
        /// </summary>
        public static string GetTaxCodeFromIntent(Intent intent)
        {
            Logger.Info("Enter");

            return intent.GetStringExtra(EXTRA_TAX_CODE_RESULT);
        }

        #endregion
    }
}
