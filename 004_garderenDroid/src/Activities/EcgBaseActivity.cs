/*
 * Shared base of the live ECG recording and its review. OnCreate finds the views, shows the
 * live-only or review-only controls according to IsRealTime, and wires zoom, export, upload and
 * the settings menu to the protected state (mSettings, mMeasurement, mEcgData, mBpm). Apart from
 * mSettings and mUploadDone, this class reads that state but never assigns it. Zoom and the
 * settings popup change mSettings in place and then call OnSettingsChanged so the subclass can
 * react. Export writes to the public downloads folder: a PDF through a background service that
 * takes its helper from a static session, an SCP file here. UploadAsync adds JSON metadata with a
 * CRC-32 of the waveform and saves the measurement. With no user it detours through a login
 * activity whose result, in OnActivityResult, resumes it; a network failure leads to a login, a
 * retry or an offline copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid.Helpers;
using garderen.Droid.Popups;
using garderen.Droid.Service;
using garderen.Droid.Views;
using garderen.Helpers;

namespace garderen.Droid.Activities
{
    /// <summary>
    /// Shared screen of the ECG review and the live recording: the trace container, heart rate,
    /// duration, date, page and zoom, the record buttons, and the upload of a recording.
    /// </summary>
    public abstract class EcgBaseActivity : BaseActivity
    {
        /// <summary>
        /// Request code of the login asked for before an upload when nobody is signed in.
        /// </summary>
        private const int REQUEST_LOGIN_FOR_UPLOAD = 2;

        /// <summary>
        /// Sent as the DeviceId of every upload's metadata; nothing else in this class reads it.
        /// </summary>
        private const string ECG_DEVICE_ID = "ABX_ECG_DONGLE";

        /// <summary>
        /// Zoom is a fraction shown times 100, so each tap moves the percentage label by 25 points.
        /// </summary>
        private const double ZOOM_STEP = 0.25;

        /// <summary>
        /// Starts as Constants.DefaultEcgSettings; zoom taps and the settings popup change it
        /// through this field, and the PDF helper is handed it as it stands at export time.
        /// </summary>
        protected EcgSettings mSettings = Constants.DefaultEcgSettings;
        /// <summary>
        /// Zero-based: SetPageIndicatorText shows it plus one, so page 0 with mTotalPage 3 reads as
        /// page 1 of 3, with localized words.
        /// </summary>
        protected int mCurrentPage;
        protected int mTotalPage;
        /// <summary>
        /// Read for the signal count and sample rate of the upload metadata and handed to both
        /// export helpers; not assigned in this class.
        /// </summary>
        protected EcgData mEcgData;
        /// <summary>
        /// The record that is exported and saved; UploadAsync writes the current user, the heart
        /// rate and fresh metadata JSON into it before saving.
        /// </summary>
        protected Measurement mMeasurement;
        /// <summary>
        /// Sent both as the metadata Pulse and as the first measurement value, and passed to the
        /// PDF helper.
        /// </summary>
        protected int mBpm;
        /// <summary>
        /// Set only by UploadDone, together with hiding the upload button.
        /// </summary>
        protected bool mUploadDone;

        protected Button mStartNewEcgButton;
        protected Button mStartRecordButton;
        protected Button mStopRecordButton;
        protected Button mUploadButton;

        private TextView mBpmTextView;
        private TextView mDurationTextView;
        private TextView mDateTextView;
        private TextView mPageIndicatorTextView;
        private TextView mZoomPercentageTextView;
        /// <summary>
        /// Follow-up of an upload waiting for a login; a non-null value marks that upload as
        /// pending, and OnActivityResult takes and clears it.
        /// </summary>
        private Action mUploadAfterLogin;

        /// <summary>
        /// True on the live recording screen, false on the review of a recording.
        /// </summary>
        protected abstract bool IsRealTime { get; }

        /// <summary>
        /// Called after the display settings change (settings popup, zoom).
        /// </summary>
        protected virtual void OnSettingsChanged()
        {
        }

        protected virtual void OnPageChanged()
        {
        }

        /// <summary>
        /// IsRealTime is read inside this method, so a subclass's answer must not depend on
        /// anything the subclass sets after calling base.OnCreate.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);
            // The layout must be set before the FindViewById calls below, which would otherwise
            // find no views.
            SetContentView(Resource.Layout.EcgBaseActivity);

            try
            {
                Initialize(GetString(Resource.String.ecg_live_capture), HomeButtonStyles.Back);

                mStartNewEcgButton = FindViewById<Button>(Resource.Id.start_new_ecg);
                mStartRecordButton = FindViewById<Button>(Resource.Id.start_record_button);
                mStopRecordButton = FindViewById<Button>(Resource.Id.stop_record_button);
                mUploadButton = FindViewById<Button>(Resource.Id.ecg_upload_button);

                mBpmTextView = FindViewById<TextView>(Resource.Id.ecg_bpm);
                mDurationTextView = FindViewById<TextView>(Resource.Id.ecg_duration);
                mDateTextView = FindViewById<TextView>(Resource.Id.ecg_date);
                mPageIndicatorTextView = FindViewById<TextView>(Resource.Id.page_indiricator_textview);
                mZoomPercentageTextView = FindViewById<TextView>(Resource.Id.zoom_percentage_textview);

                // The review offers upload, a new recording and pages; the live screen records.
                var reviewVisibility = IsRealTime ? ViewStates.Gone : ViewStates.Visible;
                mStartNewEcgButton.Visibility = reviewVisibility;
                mUploadButton.Visibility = reviewVisibility;
                mPageIndicatorTextView.Visibility = reviewVisibility;
                FindViewById(Resource.Id.ecg_date_layout).Visibility = reviewVisibility;
                // The record buttons are the opposite of the review controls: they are shown only
                // on the live screen.
                mStartRecordButton.Visibility = IsRealTime ? ViewStates.Visible : ViewStates.Gone;
                mStopRecordButton.Visibility = IsRealTime ? ViewStates.Visible : ViewStates.Gone;

                // The returned task is not awaited; UploadAsync catches its own failures inside
                // its try. Null means nothing extra runs after a successful upload.
                mUploadButton.Click += (s, e) => UploadAsync(null);

                var exportButton = FindViewById<Button>(Resource.Id.ecg_export_button);
                exportButton.Visibility = reviewVisibility;
                // The dialog's two answers export as PDF or as SCP, and the last two strings label
                // those answers in the same order.
                exportButton.Click += (s, e) => UIHelper.ShowQuestion(this, GetString(Resource.String.question_ecg_export_format), GetString(Resource.String.export),
                    (s1, e1) => Export(ExportFormat.PDF), (s1, e1) => Export(ExportFormat.SCP),
                    GetString(Resource.String.ecg_export_format_pdf), GetString(Resource.String.ecg_export_format_scp));

                // There is no upper limit: every tap adds ZOOM_STEP and lets the subclass redraw
                // through OnSettingsChanged.
                FindViewById(Resource.Id.zoom_in).Click += (s, e) =>
                {
                    mSettings.Zoom += ZOOM_STEP;
                    OnSettingsChanged();
                };

                FindViewById(Resource.Id.zoom_out).Click += (s, e) =>
                {
                    // Zoom out stops at one step. From 1.0, taps give 0.75, 0.5 and 0.25, and
                    // after that nothing changes, so zoom never reaches zero. Quarter steps are
                    // exact in a double, so the comparison sees exactly 0.25.
                    if (mSettings.Zoom > ZOOM_STEP)
                    {
                        mSettings.Zoom -= ZOOM_STEP;
                        OnSettingsChanged();
                    }
                };

                // Shows the starting zoom; for example, 1.0 shows as 100%.
                SetZoomPercentageText();

                if (IsRealTime)
                {
                    // Warnings are only for a recording about to start, never for a review.
                    ShowWarnings();
                }
            }
            catch (Exception ex)
            {
                // A failure while wiring the screen goes to ManageError instead of leaving
                // OnCreate.
                ManageError(ex);
            }
        }

        /// <summary>
        /// Before a recording, when the user asked for warnings: a low or charging battery and the
        /// phone's radio (airplane mode off) can spoil the ECG. The user records anyway or goes back.
        /// </summary>
        private void ShowWarnings()
        {
            Logger.Info("Enter");
            // Only a preference of Yes shows warnings; any other value returns silently.
            if (UserPreferences.Instance.EcgWarningEnable != Enable.Yes)
            {
                return;
            }

            // These are three independent checks; the radio warning is raised when airplane mode
            // is off.
            var warning = new ECGWarning
            {
                LowBattery = BatteryHelper.BatteryUnderThreshold(),
                InChargeBattery = BatteryHelper.BatteryInCharge(),
                AirModeNotEnable = !NetworkHelper.IsOnAirMode()
            };

            if (warning.WarningNumber == 0)
            {
                return;
            }

            // The message has one line per raised warning, then the question, joined with
            // newlines. For example, a charging phone with airplane mode off gives three lines.
            var lines = new List<string>();
            if (warning.LowBattery) lines.Add(GetString(Resource.String.warning_low_battery));
            if (warning.InChargeBattery) lines.Add(GetString(Resource.String.warning_battery_in_charge));
            if (warning.AirModeNotEnable) lines.Add(GetString(Resource.String.warning_airplane_mode));
            lines.Add(GetString(Resource.String.ecg_warning_question));

            // Only the negative answer gets a handler, and it leaves the screen through
            // OnBackPressed; the other answer runs nothing from here. The dialog is asked to be
            // non-cancelable, so an answer must be chosen.
            UIHelper.ShowQuestion(this, string.Join("\n", lines), GetString(Resource.String.attention),
                negativeHandler: (s, e) => OnBackPressed(), cancelable: false);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Returning true makes the inflated menu, with its settings item, visible.
            MenuInflater.Inflate(Resource.Menu.EcgMeasurementMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.nav_ecg_settings)
            {
                // The popup shows itself from its constructor, and its Save writes into mSettings
                // before calling OnSettingsChanged, so the object need not be kept.
                new EcgSettingsPopupWindow(this, mSettings, OnSettingsChanged);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Exports the recording to the downloads folder. A PDF is written by the export service in
        /// the background, one at a time, with its progress in a notification; an SCP-ECG file is
        /// written here.
        /// </summary>
        private void Export(ExportFormat format)
        {
            Logger.Info("Enter - Format: {0}", format);

            // The file goes in the public downloads folder, named from the measurement date (dots
            // in the time) and the lowercase format, as ECG_dd-MM-yyyy HH.mm.ss.pdf or .scp. Two
            // exports of the same measurement in the same format get the same path.
            var path = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath,
                $"ECG_{mMeasurement.Date:dd-MM-yyyy HH.mm.ss}.{format.ToString().ToLower()}");

            switch (format)
            {
                case ExportFormat.PDF:
                    // Asks about medical reports only when the measurement has some; the two
                    // answers call ExportPdf with true and with false, in that order.
                    if (mMeasurement.HasMedicalReports)
                    {
                        UIHelper.ShowQuestion(this, GetString(Resource.String.question_export_medical_report), null,
                            (s, e) => ExportPdf(path, true), (s, e) => ExportPdf(path, false));
                    }
                    else
                    {
                        ExportPdf(path, false);
                    }
                    break;

                case ExportFormat.SCP:
                    // Not awaited: Export returns while the SCP file is written, and that method
                    // shows and clears its own loading state.
                    ExportScpAsync(path);
                    break;
            }
        }

        private void ExportPdf(string path, bool includeMedicalReport)
        {
            Logger.Info("Enter - Path: {0}", path);
            // IsRunning is static, so only one PDF export runs at a time in the process; a second
            // request only shows a toast.
            if (EcgPdfExportService.IsRunning)
            {
                ShowToast(GetString(Resource.String.ecg_export_already_started));
                return;
            }

            // The helper travels through the static EcgPdfSession, not the intent, which carries
            // only the path and the file name. It must be set before StartService, and the
            // IsRunning check above keeps a running export's helper from being replaced.
            EcgPdfSession.PdfHelper = new EcgPdfHelper(this, mMeasurement, mEcgData, mSettings, includeMedicalReport, mBpm);
            ShowToast(GetString(Resource.String.ecg_export_check_notification_center));

            var intent = new Intent(this, typeof(EcgPdfExportService));
            intent.PutExtra(EcgPdfExportService.EXTRA_PDF_FILE_PATH, path);
            intent.PutExtra(EcgPdfExportService.EXTRA_PDF_FILE_NAME, Path.GetFileName(path));
            StartService(intent);
        }

        private async Task ExportScpAsync(string path)
        {
            Logger.Info("Enter - Path: {0}", path);
            SetLoading(true);

            var scpHelper = new EcgScpHelper(mMeasurement, mEcgData);
            var completed = false;
            // completed becomes true only if ExportCompleted is raised while Export runs;
            // ManageResult is then given that flag along with the path.
            scpHelper.ExportCompleted += (s, e) => completed = true;
            await scpHelper.Export(path);
            scpHelper.ManageResult(this, completed, path);

            SetLoading(false);
        }

        protected void AddEcgView(EcgBaseView view)
        {
            // The container holds one trace view at a time, so any earlier one is removed first.
            var container = FindViewById<ViewGroup>(Resource.Id.ecg_view_container_layout);
            container.RemoveAllViews();
            container.AddView(view);
        }

        /// <summary>
        /// The "waveform" part of the upload, laid out as the server reads it: the leads one after
        /// another, each sample a little-endian 8-byte double in mV.
        /// </summary>
        protected byte[] ConvertWavesToBytes(double[][] waves)
        {
            // The output is 8 bytes per sample, with no separators or lengths; for example, 12
            // leads of 5000 samples give 480000 bytes. Nothing marks where one lead ends, so the
            // lead count and lengths must be known separately.
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                foreach (var wave in waves)
                {
                    foreach (var sample in wave)
                    {
                        writer.Write(sample);
                    }
                }

                // Flush pushes any buffered bytes into the stream before ToArray copies it, while
                // both are still open.
                writer.Flush();
                return stream.ToArray();
            }
        }

        protected void UploadDone()
        {
            Logger.Info("Enter");
            // The flag is set at once; the button change goes through RunOnUiThread, so this can
            // be called from any thread.
            mUploadDone = true;
            RunOnUiThread(() => mUploadButton.Visibility = ViewStates.Gone);
        }

        /// <summary>
        /// Sends the recording with its metadata. Without a signed-in user the login screen is
        /// asked first and the upload follows a successful login. When the server cannot be
        /// reached the measurement is kept locally to be sent later.
        /// </summary>
        protected async Task UploadAsync(Action onUploaded)
        {
            Logger.Info("Enter");

            // With no user, nothing is sent and the loading state is never shown.
            if (UserHelper.CurrentUser == null)
            {
                // A null callback becomes an empty action, because OnActivityResult resumes the
                // upload only when this field is non-null.
                mUploadAfterLogin = onUploaded ?? (() => { });
                StartActivityForResult(new Intent(this, typeof(LoginActivity)), REQUEST_LOGIN_FOR_UPLOAD);
                return;
            }

            try
            {
                // From here every path, including the early return on CannotSave and all the
                // catches, ends with SetLoading(false) in the finally block.
                SetLoading(true, GetString(Resource.String.usb_uploading_data));

                mMeasurement.Patient = UserHelper.CurrentUser;
                // This assumes at least one measurement value; with none, the index throws and the
                // general catch passes the error to ManageError.
                mMeasurement.MeasurementValues[0].Value = mBpm;

                // The metadata nests the measurement, so an earlier metadata is cleared first.
                mMeasurement.EcgData.Json = null;
                // The checksum is a CRC-32 of the stored waveform bytes. ClientId is a new GUID on
                // every call, so a retry sends a different ClientId.
                var waveform = mMeasurement.EcgData.Data;
                var metaData = new EcgMetaData
                {
                    PatientId = mMeasurement.Patient.Id,
                    DeviceId = ECG_DEVICE_ID,
                    RecordingDateTime = mMeasurement.Date,
                    NumberOfSignals = mEcgData.NumberOfSignals,
                    SamplesPerSecond = mEcgData.SamplesPerSecond,
                    Pulse = mBpm,
                    Checksum = Crc32Helper.Crc32(waveform),
                    ClientId = Guid.NewGuid().ToString(),
                    Measurement = mMeasurement
                };
                mMeasurement.EcgData.Json = JsonHelper.ToJson(metaData);

                // Only CannotSave counts as a failure here; any other state is reported as a
                // success.
                var result = await mMeasurement.Save();

                if (result == MeasurementSaveStates.CannotSave)
                {
                    ShowMessage(GetString(Resource.String.usb_upload_failed));
                    return;
                }

                ShowToast(GetString(Resource.String.usb_upload_success));
                UploadDone();
                onUploaded?.Invoke();
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotAcceptable)
            {
                // 406: the server already holds this recording.
                ShowMessage(GetString(Resource.String.ecg_already_saved_error));
                // A duplicate counts as done, so the upload button is hidden and the follow-up
                // runs.
                UploadDone();
                onUploaded?.Invoke();
            }
            catch (WebException ex)
            {
                // Other web errors are split by reachability: when online, the error goes to
                // ManageError; when offline, the last recorded network state decides.
                if (!await NetworkHelper.IsOnline())
                {
                    if (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded)
                    {
                        // This attempt ends here, without saving; mUploadAfterLogin is not set, so
                        // OnActivityResult does not resume this upload.
                        UIHelper.ShowLoginActivity(this, true);
                    }
                    else if (NetworkHelper.GetLatestState() == NetworkStates.LoginRenewed)
                    {
                        // Retries the whole upload with the same follow-up; the nested call runs
                        // its own finally block, so loading is cleared twice.
                        await UploadAsync(onUploaded);
                    }
                    else
                    {
                        // The measurement is kept on the device and counts as done, so the button
                        // hides and the follow-up runs as after a real upload.
                        OfflineHelper.SaveMeasurement(mMeasurement);
                        ShowToast(GetString(Resource.String.ecg_saved_locally), ToastLength.Long);
                        UploadDone();
                        onUploaded?.Invoke();
                    }
                }
                else
                {
                    // The server is reachable but the request failed: the upload button stays
                    // visible, so the user can try again.
                    ManageError(ex);
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
            finally
            {
                SetLoading(false);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Logger.Info("Enter");
            base.OnActivityResult(requestCode, resultCode, data);

            // Resumes only a login started by UploadAsync that ended with Ok. A cancelled login
            // leaves the field set until the next attempt without a user replaces it.
            if (requestCode == REQUEST_LOGIN_FOR_UPLOAD && resultCode == Result.Ok && mUploadAfterLogin != null)
            {
                var onUploaded = mUploadAfterLogin;
                // Cleared before restarting, so the new UploadAsync can set it again if there is
                // still no user.
                mUploadAfterLogin = null;
                UploadAsync(onUploaded);
            }
        }

        protected void SetBpmText(int bpm)
        {
            mBpmTextView.Text = bpm.ToString();
        }

        protected void SetDurationText(double seconds)
        {
            // The {0:0} format rounds to whole seconds, so 12.6 shows as 13 followed by the
            // localized word.
            mDurationTextView.Text = string.Format("{0:0} {1}", seconds, GetString(Resource.String.seconds));
        }

        protected void SetDateText(DateTime date)
        {
            // Day first, with a 24-hour clock (HH).
            mDateTextView.Text = date.ToString("dd/MM/yyyy HH:mm:ss");
        }

        protected void SetPageIndicatorText()
        {
            mPageIndicatorTextView.Text = string.Format("{0} {1} {2} {3}", GetString(Resource.String.page), mCurrentPage + 1, GetString(Resource.String.of), mTotalPage);
        }

        protected void SetZoomPercentageText()
        {
            // Zoom is a fraction: 0.75 shows as 75%, and 1.25 as 125%.
            mZoomPercentageTextView.Text = string.Format("{0:0}%", mSettings.Zoom * 100);
        }
    }
}
