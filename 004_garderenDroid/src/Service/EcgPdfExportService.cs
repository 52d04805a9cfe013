using Android.App;
using Android.Content;
using garderen.Droid.Helpers;
using static garderen.Helpers.Logger;
using Logger = garderen.Helpers.Logger;
using Android.Support.V4.App;

namespace garderen.Droid.Service
{
    /// <summary>
    /// Not exported, so only this app can start the export.
    /// </summary>
    [Service(Name = "garderen.Droid.Service.PdfService", Enabled = true, Exported = false)]
    public class EcgPdfExportService : IntentService
    {
        public const string EXTRA_PDF_FILE_PATH = "EXTRA_PDF_FILE_PATH";
        public const string EXTRA_PDF_FILE_NAME = "EXTRA_PDF_FILE_NAME";

        /// <summary>
        /// Flag indicating whether the service is running.
        /// </summary>
        public static bool IsRunning { get; private set; }

        private NotificationManager mNotificationManager;
        private int mNotificationId;

        public override void OnCreate()
        {
            Logger.Info("Enter");

            base.OnCreate();

            this.mNotificationManager = NotificationManager.FromContext(this);

            IsRunning = true;
        }

        /// <summary>
        /// Occur when the service starts.
        /// </summary>
        /// <param name="intent">Intent.</param>
        protected override async void OnHandleIntent(Intent intent)
        {
            Logger.Info("Enter");

            var path = intent.GetStringExtra(EXTRA_PDF_FILE_PATH);
            var fileName = intent.GetStringExtra(EXTRA_PDF_FILE_NAME);

            // A new id per export lets several export notifications exist at once without
            // replacing each other.
            this.mNotificationId = GetNotificationId();

            // Build the notification
            this.mNotificationManager.Notify(this.mNotificationId, BuildNotification());

            var exportHelper = EcgPdfSession.PdfHelper;
            // Progress events from the shared helper update this export's notification while the
            // export runs.
            exportHelper.OnExportPage += MExportHelper_OnExportPage;

            // Export draws and writes on this worker thread and returns a finished task, so the
            // await completes before OnHandleIntent returns and the service stops.
            await exportHelper.DoExport(path);


            // Removes the ongoing notification once the export has finished.
            this.mNotificationManager.Cancel(this.mNotificationId);
        }

        /// <summary>
        /// Gets the next notification identifier.
        /// Counting from 1 to Integer.MaxValue repeatedly.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        private int GetNotificationId()
        {
            var ret = garderen.Helpers.PreferenceHelper.Instance.GetInteger(garderen.Helpers.PreferenceHelper.KEY_EXPORT_PDF_NOTIFICATION_COUNT, 0) + 1;
            // When the counter reaches int.MaxValue the stored value resets to 0, so the next id
            // is 1 again; the current call still returns int.MaxValue.
            if (ret < int.MaxValue)
            {
                garderen.Helpers.PreferenceHelper.Instance.SetInteger(garderen.Helpers.PreferenceHelper.KEY_EXPORT_PDF_NOTIFICATION_COUNT, ret);
            }
            else
            {
                garderen.Helpers.PreferenceHelper.Instance.SetInteger(garderen.Helpers.PreferenceHelper.KEY_EXPORT_PDF_NOTIFICATION_COUNT, 0);
            }

            return ret;
        }

        /// <summary>
        /// Build a notification for whether export is in progress or not
        /// </summary>
        /// <returns>The show notification.</returns>
        /// <param name="totalPage">Showing in notification as a part of the total page.</param>
        /// <param name="currentPage">Showing in notification as a part of the current page number.</param>
        private Notification BuildNotification(int totalPage = 0, int currentPage = 0)
        {
            var builder = NotificationHelper.BuildBaseNotification(this,
                GetString(Resource.String.app_name),
                GetString(Resource.String.ecg_export_in_progress_notification),
                Resource.Drawable.Icon);

            // Ongoing keeps the user from swiping the notification away while the export runs.
            builder.SetOngoing(true);

            // With no page count the notification only shows the generic in-progress text and no
            // progress bar.
            if (totalPage > 0)
            {
                // totalPage > 0 means the progress is running
                var contentText = string.Format("{0} {1} {2} {3} {4}",
                    GetString(Resource.String.ecg_export_in_progress_notification),
                    GetString(Resource.String.page),
                    currentPage,
                    GetString(Resource.String.of),
                    totalPage);
                builder.SetContentText(contentText);
                builder.SetProgress(totalPage, currentPage, false);
            }

            return builder.Build();
        }

        /// <summary>
        /// Raise when progress of Pdf Exporting change
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The event args.</param>
        private void MExportHelper_OnExportPage(object sender, Utility.ProgressEventArgs e)
        {
            Logger.Info("Enter - Max: {0}, Progress: {1}", e.Max, e.Progress);
            // Reposts under the same id, so the existing notification is updated in place.
            this.mNotificationManager.Notify(this.mNotificationId, BuildNotification(e.Max, e.Progress));
        }

        public override Android.OS.IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            Logger.Info("Enter");

            base.OnDestroy();

            IsRunning = false;
        }
    }

}
