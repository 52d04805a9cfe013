/*
 * Static Android helpers for working with other apps: checking whether a package is installed,
 * launching it, opening its store page and starting installation of an APK file. Each method logs
 * its input first and acts through the given Context, and each handles its own lookups and
 * fallbacks.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Support.V4.Content;
using Android.OS;
using Java.IO;
using garderen.Helpers;

namespace garderen.Droid.Helpers
{
    public static class PackageHelper
    {
        private const string ApkMimeType = "application/vnd.android.package-archive";

        #region Public Methods

        /// <summary>
        /// Check whether a package is installed.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="packageName">The package name.</param>
        public static bool IsAppInstalled(Context context, string packageName)
        {
            Logger.Info("Enter - Package name: {0}", packageName);
            try
            {
                // GetPackageInfo throws NameNotFoundException for an absent package, which ends at
                // the return false below.
                PackageInfo info = context.PackageManager.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                return info != null;
            }
            catch (PackageManager.NameNotFoundException)
            {
            }
            return false;
        }

        /// <summary>
        /// Start an app by its package name.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="packageName">The package name.</param>
        /// <param name="extra">Gia tri them vao</param>
        public static void StartApp(Context context, string packageName, string extra = null)
        {
            Logger.Info("Enter - Package name: {0}", packageName);
            // Returns null when the package is missing or has no launcher activity, and then
            // nothing happens.
            Intent intent = context.PackageManager.GetLaunchIntentForPackage(packageName);
            if (intent != null)
            {
                intent.AddCategory(Intent.CategoryLauncher); 
                if (!string.IsNullOrEmpty(extra))
                {
                    intent.PutExtra(Intent.ExtraText, extra);
                }
                context.StartActivity(intent);
            }            
        }

        /// <summary>
        /// Open an app in Google Play.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="packageName">The package name.</param>
        public static void OpenInGooglePlay(Context context, string packageName)
        {
            Logger.Info("Enter - Package name: {0}", packageName);
            try
            {
                string url = $"market://details?id={packageName}";
                // The market scheme opens the store app; if no activity handles it,
                // ActivityNotFoundException switches to the web URL for the same package.
                context.StartActivity(new Intent(Intent.ActionView, Uri.Parse(url)));
            }
            catch (ActivityNotFoundException)
            {
                string url = $"https://play.google.com/store/apps/details?id={packageName}";
                context.StartActivity(new Intent(Intent.ActionView, Uri.Parse(url)));
            }
        }

        /// <summary>
        /// Install an package
        /// </summary>
        /// <param name="context"></param>
        /// <param name="filePath">The file path contains package apk</param>
        public static void InstallApp(Context context, string filePath)
        {
            Logger.Info("Enter - File path: {0}", filePath);

            File apk = new File(filePath);
            // From API 24 a file URI cannot be shared with another app, so the APK is exposed
            // through a FileProvider content URI instead.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.N)
            {
                // URI for file protected by FileProvider
                var contentUri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", apk);
                // GetUriForFile above needs a provider declared with authority PackageName plus
                // ".fileprovider" whose paths cover the file, or it throws.
                var installIntent = new Intent(Intent.ActionView).SetDataAndType(contentUri, ApkMimeType);
                // The read grant lets the installer open the content URI, which it otherwise could
                // not access.
                installIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                context.StartActivity(installIntent);
            }
            else
            {
                Intent installIntent = new Intent(Intent.ActionView);
                installIntent.SetDataAndType(Uri.FromFile(apk), ApkMimeType);
                // SetFlags replaces any other flags with NewTask, which lets the installer start
                // from a non-activity Context.
                installIntent.SetFlags(ActivityFlags.NewTask);
                context.StartActivity(installIntent);
            }
        }

        #endregion // Public Methods
    }
}
