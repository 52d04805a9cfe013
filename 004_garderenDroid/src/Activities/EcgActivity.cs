/*
 * Shows a finished ECG recording page by page. The recording is either the buffer just captured in
 * real time or a measurement fetched from the server by id. OnCreate builds an EcgView whose two
 * callbacks step the current page, then a short one-shot timer reads the intent and either wraps
 * the real-time buffer into a new measurement or loads one remotely. Every redraw goes through
 * DrawAsync, which works out BPM until a value is known, renders on a worker thread, then updates
 * the labels on the UI thread. The ECG data is kept across activity recreation as JSON in the
 * saved-instance bundle.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Java.Lang;
using garderen.Domain;
using garderen.Droid.Helpers;
using garderen.Droid.Popups;
using garderen.Droid.Views;
using garderen.Helpers;
using garderen.Network;
using Exception = System.Exception;

namespace garderen.Droid.Activities
{
    /// <summary>
    /// Because of ConfigurationChanges, rotating the device does not recreate the activity;
    /// OnConfigurationChanged redraws instead.
    /// </summary>
    [Activity(Label = "EcgActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class EcgActivity : EcgBaseActivity
    {
        /// <summary>
        /// Boolean extra; when true the data comes from EcgRealTimeHelper.Instance rather than from
        /// a measurement id.
        /// </summary>
        public const string INTENT_ECG_DATA_FROM_REAL_TIME_KEY = "INTENT_ECG_DATA_KEY";
        public const string INTENT_ECG_SKIP_FIRST_SECONDS = "INTENT_ECG_SKIP_FIRST_SECONDS";
        /// <summary>
        /// String extra holding a server measurement id, read only when the real-time flag is false
        /// or absent.
        /// </summary>
        public const string INTENT_ECG_MEASUREMENT_ID_KEY = "INTENT_ECG_MEASUREMENT_ID_KEY";

        /// <summary>
        /// Bundle key under which mEcgData is stored as JSON.
        /// </summary>
        private const string SAVE_INSTANCE_STATE_ECG_DATA = "SAVE_INSTANCE_STATE_ECG_DATA";

        private EcgView mEcgView;

        /// <summary>
        /// Set to false once BPM is known, either from the server's MeasurementValues or from a
        /// successful QRS calculation, so later redraws skip the calculation.
        /// </summary>
        private bool mCalculateBpm = true;
        /// <summary>
        /// The duration and date labels are filled on the first completed draw only.
        /// </summary>
        private bool mSetInfoText = true;
        
        /// <summary>
        /// Last known orientation, so that only a real orientation change resets the page.
        /// </summary>
        private Orientation mOrientation;

        protected override bool IsRealTime => false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);

            try
            {
                mOrientation = Resources.Configuration.Orientation;

                // The first callback moves forward and the second moves back, both kept within 0
                // to mTotalPage - 1; with mTotalPage 3, a forward step from page 2 does nothing.
                mEcgView = new EcgView(this, () =>
                {
                    if (mCurrentPage < mTotalPage - 1)
                    {
                        mCurrentPage++;
                        OnPageChanged();
                    }
                }, () =>
                {
                    if (mCurrentPage != 0)
                    {
                        mCurrentPage--;
                        OnPageChanged();
                    }
                });

                AddEcgView(mEcgView);

                mStartNewEcgButton.Click += (s, e) =>
                {
                    // The real-time activity opens and this one finishes only after the
                    // unsaved-data check lets the action run.
                    CheckCurrentEcgSavedBeforeStartNew(() =>
                    {
                        UIHelper.ShowEcgRealTimeActivity(this);
                        Finish();
                    });
                };

                // Restoring before ParseIntent matters: the intent handling sees mEcgData already
                // set and keeps it.
                if (savedInstanceState?.ContainsKey(SAVE_INSTANCE_STATE_ECG_DATA) == true)
                {
                    Logger.Info("Restore ECG data from bundle");
                    mEcgData = JsonHelper.FromJson<EcgData>(savedInstanceState.GetString(SAVE_INSTANCE_STATE_ECG_DATA));
                }

                ParseIntent();
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }
        
        private void ParseIntent()
        {
            Logger.Info("Enter");

            // With AutoReset false the Elapsed handler fires once, about 100 ms later and on a
            // timer thread, after OnCreate has returned.
            var timer = new System.Timers.Timer {Interval = 100, AutoReset = false};
            timer.Elapsed += (s, e) =>
            {
                if (Intent != null)
                {
                    var measurementId = Intent.GetStringExtra(INTENT_ECG_MEASUREMENT_ID_KEY);
                    var ecgDataFromRealTimeActivity = Intent.GetBooleanExtra(INTENT_ECG_DATA_FROM_REAL_TIME_KEY, false);
                    // The mEcgData null check stops a restored recording from being replaced by
                    // the real-time helper's buffer, which is cleared right after it is taken; a
                    // restored recording is drawn the same way.
                    if (ecgDataFromRealTimeActivity)
                    {
                        if (mEcgData == null)
                        {
                            mEcgData = EcgRealTimeHelper.Instance.EcgData;
                            EcgRealTimeHelper.Instance.ClearRecordData();
                        }

                        // The measurement is dated when the intent is handled, and its wave bytes
                        // go into a RestMultipart with that same date.
                        var date = DateTime.Now;
                        var waveData = new RestMultipart
                        {
                            DateTime = date,
                            Data = ConvertWavesToBytes(mEcgData.Waves)
                        };
                        mMeasurement = Measurement.CreateEcgMeasurement(date, waveData, 0);
                        // With no current user the measurement keeps whatever patient
                        // CreateEcgMeasurement gave it.
                        if (UserHelper.CurrentUser != null)
                        {
                            mMeasurement.Patient = UserHelper.CurrentUser;
                        }

                        DrawAsync();
                    }
                    else if (!string.IsNullOrEmpty(measurementId))
                    {
                        UploadDone();
                        Logger.Info("Measurement id from Intent: {0}", measurementId);
                        LoadDataAsync(measurementId);
                    }
                }
            };
            timer.Start();
        }
        
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            Logger.Info("Enter");

            base.OnConfigurationChanged(newConfig);
            // Only a real orientation change resets to page 0, because the page count depends on
            // screen width, which DoDrawAsync reads again.
            if (newConfig.Orientation != mOrientation)
            {
                Logger.Debug("Screen orientation changed!");
                mOrientation = newConfig.Orientation;

                mCurrentPage = 0;
                DrawAsync();
            }
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            
            Logger.Info("Enter");
            // Redraws when the stopped activity comes back to the foreground.
            DrawAsync();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            Logger.Info("Enter");

            base.OnSaveInstanceState(outState);

            // Nothing is saved while no data has arrived yet, for example before the delayed
            // intent handling or a remote load has finished.
            if (mEcgData != null)
            {
                Logger.Info("Saving ECG data on bundle");
                outState.PutString(SAVE_INSTANCE_STATE_ECG_DATA, mEcgData.ToJson());
            }
        }

        protected override void OnSettingsChanged()
        {
            // Settings can change the page layout, so drawing restarts from the first page.
            mCurrentPage = 0;
            DrawAsync();
        }

        protected override void OnPageChanged()
        {
            DrawAsync();
        }

        private async Task LoadDataAsync(string measurementId)
        {
            Logger.Info("Enter");
            
            try
            {
                // Both requests run on a worker thread: the measurement first, then its ECG
                // metadata for the same id.
                await Task.Run(async () =>
                {
                    SetLoading(true);
                    global::System.Threading.Thread.Sleep(5);
                    mMeasurement = await Services.GetObjectAsync<Measurement>($"measurements/{measurementId}");
                    mEcgData = await Services.GetObjectAsync<EcgData>($"measurements/ecg-dongle-metadata?measurementId={measurementId}");
                    // A stored value replaces local detection; the cast truncates, so 72.6 is
                    // shown as 72.
                    if (mMeasurement.MeasurementValues != null && mMeasurement.MeasurementValues.Count > 0)
                    {
                        mBpm = (int)mMeasurement.MeasurementValues[0].Value;
                        RunOnUiThread(() => SetBpmText(mBpm));
                        mCalculateBpm = false;
                    }

                    SetLoading(false);
                });
                
                // Drawing starts only after both objects have been assigned.
                DrawAsync();
            }
            catch (WebException ex)
            {
                SetLoading(false);

                var isOnline = await NetworkHelper.IsOnline();

                // When offline, the network state chooses the next step; when online, the failure
                // goes to ManageError.
                if (!isOnline)
                {
                    var state = NetworkHelper.GetLatestState();
                    if (state == NetworkStates.LoginNeeded)
                    {
                        UIHelper.ShowLoginActivity(this, true);
                    }
                    else if (state == NetworkStates.LoginRenewed)
                    {
                        // After a renewed login the load is retried, with no limit and no delay.
                        await LoadDataAsync(measurementId);
                    }
                    else
                    {
                        UIHelper.ShowServicesUnavailable(this);
                    }
                }
                else
                {
                    ManageError(ex);
                }
            }
            catch (Exception ex)
            {
                SetLoading(false);
                ManageError(ex);
            }
        }

        private async Task DrawAsync()
        {
            Logger.Info("Enter");

            if (mCalculateBpm)
            {
                // CalculateBpmAsync contains no await, so it runs to the end on the calling thread
                // before drawing begins.
                CalculateBpmAsync();
            }

            await DoDrawAsync();
        }

        private async Task CalculateBpmAsync()
        {
            try
            {
                var qrsDetection = new EcgQrsDetectionHelper();
                // QRS detection runs over the waves at the recording's sample rate, and its Bpm
                // becomes the displayed value.
                var report = qrsDetection.Calculate(mEcgData.Waves, mEcgData.SamplesPerSecond);
                mBpm = report.Bpm;
                RunOnUiThread(() => SetBpmText(mBpm));
                mCalculateBpm = false;
            }
            catch (Exception ex)
            {
                // On failure mCalculateBpm stays true, so the next draw tries again.
                Logger.Error(ex);
            }
        }

        private async Task DoDrawAsync()
        {
            Logger.Info("Enter");

            var watch = Stopwatch.StartNew();

            await Task.Run(() =>
            {
                SetLoading(true);
                global::System.Threading.Thread.Sleep(5);

                try
                {
                    var displayMetrics = new Android.Util.DisplayMetrics();
                    // GetRealMetrics gives the full physical width in pixels, and Init uses it to
                    // work out how many pages there are.
                    WindowManager.DefaultDisplay.GetRealMetrics(displayMetrics);
                    
                    mTotalPage = mEcgView.Init(mEcgData.Clone(), mSettings, mCurrentPage, displayMetrics.WidthPixels);
                    mEcgView.Draw(mCurrentPage);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                SetLoading(false);
            });

            RunOnUiThread(() =>
            {
                if (mSetInfoText)
                {
                    // Duration in seconds is samples divided by rate; the double casts keep the
                    // fraction, so 15100 samples at 500 per second gives 30.2 rather than 30.
                    SetDurationText((double)mEcgData.NumberOfSamples / (double)mEcgData.SamplesPerSecond);
                    SetDateText(mMeasurement.Date);
                    mSetInfoText = false;
                }
                SetPageIndicatorText();
                SetZoomPercentageText();
            });

            Logger.Debug("Elapsed time(ms): {0}", watch.ElapsedMilliseconds);
        }
        
        private void CheckCurrentEcgSavedBeforeStartNew(global::System.Action action)
        {
            // The prompt appears only when data exists and has not been uploaded; one choice runs
            // the action at once, and the upload choice runs it after UploadAsync completes.
            if (mEcgData != null && !mUploadDone)
            {
                Logger.Warn("Ecg not saved. Asking if user is sure to continue without save");

                UIHelper.ShowQuestion(this,
                    Resource.String.attention,
                    Resource.String.ecg_current_not_saved,
                    -1,
                    -1,
                    Resource.String.ecg_upload,
                    (s, e) => action(),
                    null,
                    (s, e) => UploadAsync(() => action()));
            }
            else
            {
                // With no data, or data already uploaded, the action runs without asking.
                action();
            }
        }
    }
}
