/*
 * Downloads the newest medical report PDF of a measurement into the public Downloads folder. The
 * measurement arrives as JSON in an intent extra; without it the activity closes. Control runs
 * from the storage permission check, possibly through OnRequestPermissionsResult, to building the
 * API path. An overwrite question follows if the file exists, then the download on a worker
 * thread, and finally a clickable link to the file's folder. A failed download deletes the partial
 * file, and a renewed login retries the download.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Helpers;
using garderen.Droid.Helpers;
using garderen.Network;
using Console = System.Console;
using Environment = Android.OS.Environment;
using Exception = System.Exception;

namespace garderen.Droid.Activities
{
    [Activity(Label = "DownloadMedicalReportActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DownloadMedicalReportActivity : BaseActivity
    {
        public const string EXTRA_MEASUREMENT = "EXTRA_MEASUREMENT";

        /// <summary>
        /// Request code that OnRequestPermissionsResult matches before acting on the result.
        /// </summary>
        private const int REQUEST_WRITE_EXTERNAL_STORAGE = 100;

        private TextView mTextView;
        private ProgressBar mProgressBar;
        private Measurement mMeasurement;
        

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DownloadMedicalReportActivity);

            try
            {
                Initialize(GetString(Resource.String.medical_report), HomeButtonStyles.Back);

                mTextView = FindViewById<TextView>(Resource.Id.textView);
                mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
                // A missing or unparsable extra yields null, which closes the activity without
                // downloading.
                mMeasurement = JsonHelper.FromJson<Measurement>(Intent.GetStringExtra(EXTRA_MEASUREMENT));

                if (mMeasurement != null)
                {
                    CheckStoragePermissionBeforeDownload();
                }
                else
                {
                    Finish();
                }
                
            }
            catch (Exception e)
            {
                ManageError(e);
            }
        }

        private void CheckStoragePermissionBeforeDownload()
        {
            Logger.Info("Enter");
            // Only write permission is checked. When it is missing, both read and write are
            // requested, and the flow continues in OnRequestPermissionsResult.
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) ==
                Permission.Granted)
            {
                DownloadMedicalReport();
            }
            else
            {
                RequestPermissions(new []{Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage}, 
                    REQUEST_WRITE_EXTERNAL_STORAGE);
            }
        }

        private void DownloadMedicalReport()
        {
            Logger.Info("Enter");
            string api = string.Empty;

            // Sorting by Date descending puts the newest report at index 0. The sorted list
            // replaces the measurement's own list.
            mMeasurement.MedicalReports = mMeasurement.MedicalReports.OrderByDescending(i => i.Date).ToList();

            // Only the single category id listed here builds a download path. Other categories
            // leave api as it was initialised.
            switch (mMeasurement.MeasurementCategory.Id)
            {
                case "ccdc69a4-37b6-4276-905c-c752ab476027":
                    api = $"/holtermedicalreports/download?medicalReportId={mMeasurement.MedicalReports[0].Id}";
                    break;
            }

            // Not awaited; the async method updates the UI and handles its own errors.
            DoDownloadMedicalReportAsync(api);
        }

        private async Task DoDownloadMedicalReportAsync(string api)
        {
            Logger.Info("Enter");

            string downloadsPath = Path.Combine(
                Environment.ExternalStorageDirectory.AbsolutePath, Environment.DirectoryDownloads);

            // The file name joins the patient's last and first names with the measurement date.
            // The time uses dots, so 14:05:09 becomes 14.05.09.
            string fileName = $"Report_{mMeasurement.Patient.LastName}_{mMeasurement.Patient.FirstName}_{mMeasurement.Date:dd-MM-yyyy HH.mm.ss}.pdf";
            string path = Path.Combine(downloadsPath, fileName);
            mTextView.Text = string.Format(Application.Context.GetString(Resource.String.download_medical_report_in_progress), fileName);
            mProgressBar.Indeterminate = true;

            // If the file exists, the user chooses overwrite or cancel. Overwrite deletes the old
            // file and downloads again; cancel closes the activity.
            if (File.Exists(path))
            {
                UIHelper.ShowQuestion(this,
                    string.Format(this.GetString(Resource.String.file_exists), path),
                    GetString(Resource.String.attention),
                    async (obj, evt) =>
                    {
                        File.Delete(path);
                        await DoDownloadAsync(api, fileName, path);
                    },
                    (obj1, evt1) =>
                    {
                        Finish();
                    },
                    GetString(Resource.String.overwrite), GetString(Resource.String.cancel));
            }
            else
            {
                await DoDownloadAsync(api, fileName, path);
            }
        }

        private async Task DoDownloadAsync(string api, string fileName, string path)
        {
            Logger.Info("Enter");

            // The download runs on a worker thread, so the login and error handling in the catches
            // start from that thread too. A failed download deletes the partial file.
            var loginRenewed = false;
            await Task.Run(async () =>
            {
                try
                {
                    var fStream = await garderen.Network.Services.GetFileStreamAsync(api);
                    // File.Create truncates any existing file, so the stream copy always starts
                    // from an empty file.
                    using (var fileStream = System.IO.File.Create(path))
                    {
                        await fStream.CopyToAsync(fileStream);
                    }
                }
                catch (System.Net.WebException webEx)
                {
                    File.Delete(path);
                    if (!await NetworkHelper.IsOnline())
                    {
                        // Offline with LoginNeeded sends the user to login; LoginRenewed
                        // retries once this attempt is over, with no limit on attempts.
                        if (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded)
                        {
                            UIHelper.ShowLoginActivity(this);
                        }
                        else if (NetworkHelper.GetLatestState() == NetworkStates.LoginRenewed)
                        {
                            loginRenewed = true;
                        }
                        else
                        {
                            ManageError(webEx);
                        }   
                    }
                    else
                    {
                        ManageError(webEx);
                    }
                }
                catch (Exception e)
                {
                    File.Delete(path);
                    ManageError(e);
                }

            });

            // Retries only after the worker thread has finished, by calling this method again with
            // the same arguments.
            if (loginRenewed)
            {
                await DoDownloadAsync(api, fileName, path);
                return;
            }

            // A failed attempt has already deleted the file, so the missing file means there is
            // nothing to register or show.
            if (!File.Exists(path))
                return;

            DownloadManager dManager = DownloadManager.FromContext(Android.App.Application.Context);
            // Registers the saved PDF with the system DownloadManager, passing its size, so it
            // appears among completed downloads. The null-conditional skips this step when no
            // manager is returned.
            dManager?.AddCompletedDownload(fileName, "Download", true, "application/pdf", path, new FileInfo(path).Length, true);

            DownloadCompleted(path);
        }

        /// <summary>
        /// Replaces the progress text with the completion message and makes the file path in it
        /// clickable. Clicking opens a chooser for the folder that contains the file.
        /// </summary>
        private void DownloadCompleted(string filePath)
        {
            Logger.Info("Enter - File path: {0}", filePath);
            
            string txt = GetString(Resource.String.download_completed) + filePath;
            SpannableString txtSpannable = new SpannableString(GetString(Resource.String.download_completed) + filePath);

            TextClickableSpan clickableSpan = new TextClickableSpan();

            clickableSpan.Click += (v) =>
            {
                Intent intent = new Intent(Intent.ActionView);
                // Points the view intent at the file's directory rather than the file, with a
                // folder MIME type.
                intent.SetDataAndType(Android.Net.Uri.Parse(Path.GetDirectoryName(filePath)), "resource/folder");

                Intent browserIntent = Intent.CreateChooser(intent, "Open ...");
                // NewTask is added to the chooser intent before it is started.
                browserIntent.AddFlags(ActivityFlags.NewTask);
                StartActivity(browserIntent);
            };

            // txt and the spannable hold the same text, so an index found in txt is valid for the
            // span. The span covers exactly the path characters.
            int startIndex = txt.IndexOf(filePath);
            txtSpannable.SetSpan(clickableSpan, startIndex, startIndex + filePath.Length, SpanTypes.ExclusiveExclusive);

            mTextView.TextFormatted = txtSpannable;
            // LinkMovementMethod is what routes taps on the TextView to the clickable span.
            mTextView.MovementMethod = new LinkMovementMethod();
            mProgressBar.Visibility = ViewStates.Gone;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Logger.Info("Enter");
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Ignores other request codes and empty results, which Android can deliver when the
            // request is interrupted. grantResults[0] belongs to the first permission requested,
            // ReadExternalStorage.
            if (requestCode == REQUEST_WRITE_EXTERNAL_STORAGE && grantResults.Length > 0)
            {
                if (grantResults[0] == Permission.Granted)
                {
                    DownloadMedicalReport();
                }
                else
                {
                    UIHelper.ShowToast(this, GetString(Resource.String.permission_denied_warning), ToastLength.Long);
                    Finish();
                }
            }
        }
    }

    /// <summary>
    /// Adapts ClickableSpan to a delegate, so a click handler can be attached as a lambda. A click
    /// with no handler set does nothing.
    /// </summary>
    public class TextClickableSpan : ClickableSpan
    {
        public Action<View> Click { get; set; }

        public override void OnClick(View widget)
        {
            Click?.Invoke(widget);
        }
    }
}
