/*
 * Serves as the base for exporters that write a measurement's ECG to a file. A subclass receives
 * the context, measurement, signal data, display settings, report flag and heart rate through the
 * constructor and implements Export. After an export, ManageResult reports the outcome on the UI
 * thread. On success it shows a toast naming the file and registers the file with the Android
 * DownloadManager; on failure it shows an error toast and removes the file. Subclasses can signal
 * completion through OnExportCompleted.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using System;
using System.IO;
using System.Threading.Tasks;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Helpers
{
    public abstract class EcgExportHelper
    {
        public event EventHandler ExportCompleted;
        protected virtual void OnExportCompleted(EventArgs e)
        {
            ExportCompleted?.Invoke(this, e);
        }

        protected readonly Context mContext;
        protected readonly Domain.Measurement mMeasurement;
        protected readonly Domain.EcgData mEcgData;
        protected readonly Domain.EcgSettings mEcgSettings;
        protected readonly bool mIncludeMedicalReport;
        protected readonly int mBpm;


        protected EcgExportHelper(Context context, Domain.Measurement measurement, Domain.EcgData ecgData, Domain.EcgSettings ecgSettings, bool includeMedicalReport, int bpm)
        {
            mContext = context;
            mMeasurement = measurement;
            mEcgData = ecgData;
            mEcgSettings = ecgSettings;
            mIncludeMedicalReport = includeMedicalReport;
            mBpm = bpm;
        }

        public abstract Task Export(string path);

        /// <summary>
        /// Does nothing at all, not even deleting a failed file, when context is null; the work is
        /// posted with RunOnUiThread because toasts must be shown on the main thread.
        /// </summary>
        public void ManageResult(Activity context, bool result, string path)
        {
            Logger.Info("Enter - Result: {0}", result);
            if (context != null)
            {
                context.RunOnUiThread(() =>
                {
                    if (result)
                    {
                        string fileName = Path.GetFileName(path);
                        string msg = string.Format(context.GetString(Resource.String.export_completed), fileName);
                        UIHelper.ShowToast(context, msg, ToastLength.Short);
                        AddCompletedDownload(path, fileName);
                    }
                    else
                    {
                        UIHelper.ShowToast(context, context.GetString(Resource.String.ecg_export_failed), ToastLength.Short);
                        DeleteFile(path);
                    }
                });
            }
        }

        public void AddCompletedDownload(string path, string fileName, string description = "ECG")
        {
            Logger.Info("Enter");
            DownloadManager downloadManager = DownloadManager.FromContext(Application.Context);
            string mimetype = GetMimeType(path);
            // The size argument comes from reading the whole file into memory; the final true asks
            // for a download notification.
            downloadManager.AddCompletedDownload(fileName, "ECG", true, mimetype, path, File.ReadAllBytes(path).Length, true);
        }

        public string GetMimeType(string path)
        {
            // A PDF is registered as such, any other file (the SCP export) as generic binary data.
            return Path.GetExtension(path).Equals(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "application/octet-stream";
        }

        /// <summary>
        /// Checks existence first, so a file that was never created is not an error.
        /// </summary>
        private void DeleteFile(string path)
        {
            Logger.Info("Enter - File path: {0}, Exits: {1}", path, File.Exists(path));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
