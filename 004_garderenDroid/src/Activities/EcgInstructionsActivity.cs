/*
 * Shows a paged set of ECG instruction screens with dot indicators and previous/next buttons, and
 * can copy a PDF guide bundled in the app assets into the public Downloads folder. Tapping the
 * guide link first checks write-storage permission: if it is granted the copy starts at once,
 * otherwise the system asks the user and OnRequestPermissionsResult starts the copy after a grant.
 * The copy runs on a background task. If the file already exists, an overwrite question is shown
 * on the UI thread. After the copy, the file is registered with DownloadManager and a toast is
 * shown, also on the UI thread.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Bindings.CrashlyticsKit;
using System;
using System.IO;
using System.Threading.Tasks;
using garderen.Droid.Adapters;
using garderen.Droid.Helpers;
using garderen.Helpers;
using Xamarin.Android.Support.V7.AppCompat;
using Environment = Android.OS.Environment;

namespace garderen.Droid.Activities {
    [Activity(Label = "EcgInstructionsActivity", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class EcgInstructionsActivity : BaseActivity {
        #region Constants

        /// <summary>
        /// Request code sent with RequestPermissions and matched in OnRequestPermissionsResult to
        /// recognise the answer to this request.
        /// </summary>
        private const int REQUEST_WRITE_EXTERNAL_STORAGE = 100;

        #endregion

        #region Private & protected attributes
        protected ViewPager mPager;
        protected PagerAdapter mPagerAdapter;
        protected Button mButtonPrev;
        protected Button mButtonNext;
        protected TextView mDownloadUserGuide;
        #endregion

        #region Initialization
        protected override void OnCreate(Bundle savedInstanceState) {
            Logger.Info(LOG_ENTER);
            base.OnCreate(savedInstanceState);
            Crashlytics.SetString(ACTIVITY_KEY, nameof(EcgInstructionsActivity));

            SetContentView(Resource.Layout.EcgInstructionsActivity);

            // Instantiate a ViewPager and a PagerAdapter.
            mPager = FindViewById<ViewPager>(Resource.Id.pager);
            mPagerAdapter = new EcgInstructionsPagerAdapter(SupportFragmentManager, this);
            mPager.Adapter = mPagerAdapter;
            var tabLayout = FindViewById<TabLayout>(Resource.Id.tab_dots);
            tabLayout.SetupWithViewPager(mPager, true); // With this, tabs act like dots (indicators)

            mButtonPrev = FindViewById<Button>(Resource.Id.button_prev);
            // ArrowScroll with Left moves the pager one page back, as a left arrow key press
            // would.
            mButtonPrev.Click += delegate { mPager.ArrowScroll((int)FocusSearchDirection.Left); };
            mButtonNext = FindViewById<Button>(Resource.Id.button_next);
            mButtonNext.Click += delegate { mPager.ArrowScroll((int)FocusSearchDirection.Right); };

            mDownloadUserGuide = FindViewById<TextView>(Resource.Id.download_user_guide);
            // Nothing awaits this async handler, so errors from the permission check or the copy
            // must be caught here and passed to ManageError.
            mDownloadUserGuide.Click += async delegate {
                try {
                    await CheckStoragePermission();
                }
                catch (Exception ex) {
                    ManageError(ex, null);
                }
            };
            mDownloadUserGuide.Visibility = ViewStates.Gone;
        }
        #endregion

        #region Private & protected methods

        /// <summary>
        /// When permission is missing, this method returns as soon as the request is sent, before
        /// the user answers; the copy then depends on OnRequestPermissionsResult.
        /// </summary>
        private async Task CheckStoragePermission() {
            Logger.Info(LOG_ENTER);
            var status = ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage);

            if (status == Permission.Granted)
                await DownloadUserGuide();
            else
                RequestPermissions(new string[] { Manifest.Permission.WriteExternalStorage },
                    REQUEST_WRITE_EXTERNAL_STORAGE);
        }

        /// <summary>
        /// The whole body runs on the thread pool, so the existence check and the copy stay off the
        /// UI thread. The dialog must be posted through RunOnUiThread. When the file exists, the
        /// await ends once the question is posted; the copy happens later, and only if the user
        /// picks overwrite. Cancel does nothing.
        /// </summary>
        private async Task DownloadUserGuide() {
            Logger.Info(LOG_ENTER);
            await Task.Run(async () => {
                var dir = Path.Combine(Environment.ExternalStorageDirectory.AbsolutePath, Environment.DirectoryDownloads);
                var filePath = Path.Combine(dir, "GalmetixEcgUserGuideV1.pdf");
                Logger.Info("Path: {0}", filePath);

                if (File.Exists(filePath)) {
                    Logger.Warn("File exits, path: {0}", filePath);
                    RunOnUiThread(() => {
                        UIHelper.ShowQuestion(this, string.Format(GetString(Resource.String.file_exists), filePath),
                            GetString(Resource.String.attention),
                            async (obj, evt) => {
                                // This callback runs from the dialog button, so the delete and
                                // this copy start on the UI thread.
                                File.Delete(filePath);
                                await DoDownload(filePath);
                            },
                            (obj, evt) => { },
                            GetString(Resource.String.overwrite),
                            GetString(Resource.String.cancel));
                    });
                } else
                    await DoDownload(filePath);
            });
        }

        /// <summary>
        /// FileMode.Create makes a new file or truncates an existing one. Exceptions from opening
        /// the asset or writing the file go to the caller.
        /// </summary>
        private async Task DoDownload(string filePath) {
            Logger.Info(LOG_ENTER);
            var stream = Assets.Open("GalmetixEcgUserGuideV1.pdf");
            FileStream fs = new FileStream(filePath, FileMode.Create);
            await stream.CopyToAsync(fs);
            fs.Close();
            NotifyDownloadCompleted("GalmetixEcgUserGuideV1.pdf", filePath, "application/pdf");
        }

        /// <summary>
        /// AddCompletedDownload lists the file in the system downloads with a notification and
        /// marks it scannable by the media scanner. Its size argument comes from reading the whole
        /// file into memory and taking the array length.
        /// </summary>
        private void NotifyDownloadCompleted(string fileName, string filePath, string mimeType) {
            Logger.Info(LOG_ENTER);
            RunOnUiThread(() => {
                DownloadManager dmg = DownloadManager.FromContext(this);
                dmg.AddCompletedDownload(fileName, GetString(Resource.String.user_guide), true, mimeType, filePath, File.ReadAllBytes(filePath).Length, true);
                string showText = $"{GetString(Resource.String.download_completed)} {GetString(Resource.String.path)} {filePath}";
                UIHelper.ShowToast(this, showText);
            });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults) {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Only this activity's request code is handled, and an empty result array is ignored.
            // Since one permission was requested, only the first result is checked. A denial does
            // nothing.
            if (requestCode == REQUEST_WRITE_EXTERNAL_STORAGE && grantResults.Length >= 1) {
                if (grantResults[0] == Permission.Granted)
                    DownloadUserGuide();
            }
        }
        #endregion
    }
}
