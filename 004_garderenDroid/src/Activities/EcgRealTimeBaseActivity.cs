/*
 * Runs a live ECG capture screen for concrete device activities. After a device connects, it does
 * one of two things: it streams and draws the trace while the user starts an open-ended or
 * fixed-length recording, or, with the live-view preference off, it shows a progress layout for a
 * preset capture. The acquisition, parsing, drawing and heart-rate tasks are kept in one list.
 * Stopping cancels the shared token on EcgRealTimeHelper.Instance and polls until every listed
 * task has finished, then clears the helper. To end a recording, the raw bytes held by the helper
 * are parsed by the subclass's DataParser, optionally trimmed, wrapped as a measurement and stored
 * on the helper; EcgActivity is then opened and this screen finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Pdf;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using NLog.Layouts;
using garderen.Domain;
using garderen.Droid.Fragments;
using garderen.Droid.Helpers;
using garderen.Droid.Interfaces;
using garderen.Droid.Views;
using garderen.Helpers;
using Timer = System.Timers.Timer;


namespace garderen.Droid.Activities
{
    [Activity(Label = "EcgRealTimeBaseActivity")]
    public abstract class EcgRealTimeBaseActivity : EcgBaseActivity
    {
        #region Constants

        /// <summary>
        /// Request code matched in OnRequestPermissionsResult so that only the RecordAudio request
        /// started by StartSpeechRecognizer resumes listening.
        /// </summary>
        private const int RECORD_AUDIO_PERMISSION_REQUEST = 3001;

        /// <summary>
        /// Utterance id attached to spoken error prompts; when speech of an utterance with this id
        /// completes, OnTextToSpeechCompleted starts the recognizer again so the user can repeat
        /// the command.
        /// </summary>
        private const string TextToSpeechGenericMessageWithSpeechRecognizer =
            "ttsGenericMessageWithSpeechRecognizer";

        private const bool UseSpeechRecognizer = false;

        #endregion

        #region Private fields

        /// <summary>
        /// The view that draws the ECG waves.
        /// </summary>
        private EcgRealTimeView mEcgRealTimeView;

        /// <summary>
        /// Indicates if the operation has been started.
        /// </summary>
        private bool mStarted;

        /// <summary>
        /// Timed used to show the "Start record" button
        /// </summary>
        private Timer mShowRecordButtonTimer;

        /// <summary>
        /// Timer used to manage the duration of a record (10s -> 10s -> 60s)
        /// </summary>
        private Timer mDurationTimer;

        /// <summary>
        /// Rec time in seconds
        /// </summary>
        private int mDurationSeconds;

        /// <summary>
        /// Timer used from manage the conclusion of a Prefixed record
        /// </summary>
        private Timer mPrefixedRecordTimer;

        /// <summary>
        /// Indicates if the operation has been cancelled.
        /// </summary>
        private bool mOperationCancelled;

        /// <summary>
        /// Started prefixed record text
        /// </summary>
        protected TextView mPrefixedRecProgressText;

        /// <summary>
        /// Speech helper
        /// </summary>
        private SpeechHelper mSpeechHelper;

        /// <summary>
        /// Running acquisition, parsing and drawing tasks.
        /// </summary>
        private readonly List<Task> mTasks = new List<Task>();

        #endregion

        #region Abstract properties

        /// <summary>
        /// Gets called by ECG device.
        /// </summary>
        protected abstract IEcgRealTimeData DataParser { get; }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Runs last in StopAsync, after the running tasks have completed and the helper has been
        /// cleared, so subclass state can be reset without tasks still touching it.
        /// </summary>
        protected abstract void Clear();

        #endregion

        #region Overridden properties

        /// <inheritdoc />
        protected override bool IsRealTime => true;

        #endregion

        #region Overridden methods

        /// <inheritdoc />
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("OnCreate");
            base.OnCreate(savedInstanceState);

            // Locks the screen to the portrait variant the device is in now, normal or upside
            // down, so a rotation during capture does not recreate the activity.
            if (WindowManager.DefaultDisplay.Rotation == SurfaceOrientation.Rotation180)
            {
                RequestedOrientation = ScreenOrientation.ReversePortrait;
            }
            else
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            // Live display with Bluetooth devices is refused. Finish only schedules the close, so
            // the setup below still executes in this call.
            if (UserPreferences.Instance.EcgShowRealTime == Enable.Yes &&
                UserPreferences.Instance.EcgTypes == EcgTypes.Bluetooth)
            {
                ShowToast(GetString(Resource.String.function_temporarily_unavailable), ToastLength.Long);
                this.Finish();
            }
            
            // With the real-time preference on, the live trace view and record buttons are used.
            // With it off, only the progress layout for a preset-length capture is shown.
            if (UserPreferences.Instance.EcgShowRealTime == Enable.Yes)
            {
                try
                {
                    // The view is built on the same parser that acquires data, so its
                    // ParseDataAsync and DrawAsync work on what AcquireDataAsync collects.
                    mEcgRealTimeView = new EcgRealTimeView(this, this.DataParser);

                    if (UserPreferences.Instance.EcgShowRealTime == Enable.Yes)
                    {
                        this.AddEcgView(mEcgRealTimeView);
                    }

                    // Both buttons start hidden. Start shows the start button after 5 seconds, and
                    // the recording timers show the stop button once 10 seconds have been
                    // recorded.
                    mStartRecordButton.Visibility = ViewStates.Gone;
                    this.mStartRecordButton.Click += (s, e) =>
                    {
                        mStartRecordButton.Visibility = ViewStates.Gone;
                        this.StartRecording();
                    };

                    // A long press starts a fixed-length recording with no preset seconds, which
                    // opens the 10/30/60 seconds question inside
                    // StartPrefixedRecordingWithRealTime.
                    this.mStartRecordButton.LongClick += (s, e) =>
                    {
                        this.StartPrefixedRecordingWithRealTime();
                    };

                    mStopRecordButton.Visibility = ViewStates.Gone;
                    this.mStopRecordButton.Click += (s, e) =>
                    {
                        Logger.Info("Stop record button click");
                        // Not awaited; FinishRecordingAsync catches its own failures through
                        // ManageError.
                        this.FinishRecordingAsync();
                    };
                }
                catch (Exception ex)
                {
                    this.ManageError(ex);
                }
            }
            else
            {
                // Without live display only the progress layout is used, and
                // mPrefixedRecProgressText is assigned only here, which
                // StartPrefixedRecordingAsync depends on.
                SetContentView(Resource.Layout.EcgProgressLayout);
                Initialize(GetString(Resource.String.ecg_live_capture), HomeButtonStyles.Back);
                SupportActionBar.Hide();
                mPrefixedRecProgressText = FindViewById<TextView>(Resource.Id.ecg_progress_text);
            }
        }

        /// <summary>
        /// Listening starts at once only if RecordAudio is already granted. Otherwise the
        /// permission is requested and OnRequestPermissionsResult starts listening on grant.
        /// </summary>
        private void StartSpeechRecognizer()
        {
            Logger.Info("Enter");

            this.mSpeechHelper = new SpeechHelper(this, this.OnSpeechRecognizerResults, this.OnTextToSpeechCompleted, true);

            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.RecordAudio) == Permission.Denied)
            {
                ActivityCompat.RequestPermissions(this, new[] { Manifest.Permission.RecordAudio }, RECORD_AUDIO_PERMISSION_REQUEST);
                return;
            }

            this.mSpeechHelper?.StartSpeechRecognizer();
        }

        /// <summary>
        /// Turns a spoken command into a recording length. The first recognition result must
        /// contain one of the comma-separated keywords from the resource string; each keyword is
        /// escaped, so it matches literally and case-insensitively. The first run of digits is then
        /// taken as seconds, and it must lie between 10 and 60 inclusive. For example, a phrase
        /// holding a keyword and "30" starts a 30-second recording. Rejections are spoken with the
        /// generic utterance id, so listening resumes after them.
        /// </summary>
        private void OnSpeechRecognizerResults(IList<string> results)
        {
            Logger.Info("Enter");

            try
            {
                // Just use the first result
                string match = results[0];
                string[] keywords = this.GetString(Resource.String.tts_start_ecg_recording_text_to_find)
                    .Split(',', StringSplitOptions.RemoveEmptyEntries);

                string foundKeyword = keywords.FirstOrDefault(keyword => Regex.IsMatch(match, Regex.Escape(keyword),
                    RegexOptions.IgnoreCase));

                if (foundKeyword == null)
                {
                    this.ShowToastAndSpeak("Comando non riconosciuto, riprovare",
                        TextToSpeechGenericMessageWithSpeechRecognizer);
                    return;
                }

                // Only the first digit run counts: a phrase with "20" and then "30" yields 20.
                string capture = Regex.Match(match, @"\d+").Value;

                if (string.IsNullOrEmpty(capture))
                {
                    this.ShowToastAndSpeak("Tempo di registrazione non specificato",
                        TextToSpeechGenericMessageWithSpeechRecognizer);
                    return;
                }

                // A digit run too long for an int makes int.Parse throw; the catch below only logs
                // it, and nothing is spoken.
                int seconds = int.Parse(capture);

                if (seconds < 10)
                {
                    this.ShowToastAndSpeak("Non è possibile registrare meno di 10 secondi",
                        TextToSpeechGenericMessageWithSpeechRecognizer);
                    return;
                }

                if (seconds > 60)
                {
                    this.ShowToastAndSpeak("Non è possibile registrare più di 60 secondi",
                        TextToSpeechGenericMessageWithSpeechRecognizer);
                    return;
                }

                // Spoken without an utterance id, so the recognizer is not restarted once the
                // recording begins.
                this.ShowToastAndSpeak(string.Format(this.GetString(Resource.String.tts_ecg_record_started), seconds));
                this.StartPrefixedRecordingWithRealTime(seconds);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "TTS error");
            }
        }

        private void OnTextToSpeechCompleted(string utteranceId)
        {
            Logger.Info("Enter - UtteranceId: {0}", utteranceId);

            if (TextToSpeechGenericMessageWithSpeechRecognizer.Equals(utteranceId))
            {
                this.mSpeechHelper?.StartSpeechRecognizer();
            }
        }

        /// <summary>
        /// A null utteranceId means completion of this speech does not restart listening.
        /// </summary>
        private void ShowToastAndSpeak(string msg, string utteranceId = null)
        {
            Logger.Info("Enter - Message: {0}", msg);

            this.ShowToast(msg, ToastLength.Long);
            this.mSpeechHelper?.PlayTextToSpeech(msg, utteranceId);
        }

        /// <inheritdoc />
        protected override void OnSettingsChanged()
        {
            // A settings change only redraws the existing view with the new settings; acquisition
            // keeps running.
            this.Restart();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// In live mode, streaming starts immediately without being awaited. Otherwise the duration
        /// question is shown on the UI thread and nothing is acquired until the user answers.
        /// </summary>
        protected void DeviceConnectionDone()
        {
            Logger.Info("Enter");

            // If only real-time data are required continue, otherwise let the user decide when to start the operation
            if (UserPreferences.Instance.EcgShowRealTime == Enable.Yes)
            {
                Start();
            }
            else
            {
                this.RunOnUiThread(() => { StartAskingRecordTimeAsync(); });
            }
        }

        /// <summary>
        /// Stopping first cancels and waits for the tasks and clears helper state before the screen
        /// closes.
        /// </summary>
        protected async Task DeviceDisconnectedAsync()
        {
            Logger.Info("Enter");

            await this.StopAsync();

            this.Finish();
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// The list is cleared before the four tasks are added, so ResetAsync waits only for this
        /// run's acquisition, parsing, drawing and BPM tasks. CalculateBpmAsync exits when the
        /// helper's cancellation token is cancelled.
        /// </summary>
        private async Task Start()
        {
            Logger.Info("Enter");

            this.mEcgRealTimeView.Init();
            this.mTasks.Clear();
            this.mTasks.Add(this.DataParser.AcquireDataAsync());
            this.mTasks.Add(this.mEcgRealTimeView.ParseDataAsync());
            this.mTasks.Add(this.mEcgRealTimeView.DrawAsync());
            this.mTasks.Add(this.CalculateBpmAsync());

            // If a recording is already flagged, the start button is not scheduled; otherwise it
            // appears 5 seconds after streaming starts.
            if (!EcgRealTimeHelper.Instance.StartRecording)
            {
                this.mShowRecordButtonTimer = new Timer
                {
                    Interval = 5000, //5 seconds
                    AutoReset = false
                };
                mShowRecordButtonTimer.Elapsed += (s1, e1) =>
                {
                    Logger.Info("Waiting time to show start record button elapsed!");
                    RunOnUiThread(() =>
                    {
                        // Checked on the UI thread when the 5 seconds elapse, so a stop requested
                        // earlier keeps the button hidden.
                        if (!EcgRealTimeHelper.Instance.CancellationTokenSource.IsCancellationRequested)
                        {
                            mStartRecordButton.Visibility = ViewStates.Visible;
                        }
                    });
                };
                Logger.Debug("Show start record button timer started!");
                mShowRecordButtonTimer.Start();
            }

            mStarted = true;
            // Completes only after all four tasks finish, which happens after ResetAsync cancels
            // the shared token.
            await Task.WhenAll(mTasks.AsParallel().Select(async task => await task));
        }
        
        /// <summary>
        /// Open-ended recording. The timer ticks each second on a pool thread, where the counter is
        /// incremented, while the text and buttons are updated on the UI thread.
        /// </summary>
        private void StartRecording()
        {
            EcgRealTimeHelper.Instance.StartRecording = true;
            this.ShowToast("Registrazione avviata");

            mDurationTimer = new Timer
            {
                AutoReset = true,
                Interval = 1000 //1 second
            };
            mDurationTimer.Elapsed += (s, e) => 
            {
                mDurationSeconds++;
                RunOnUiThread(() =>
                {
                    SetDurationText(mDurationSeconds);
                    // The stop button appears at 10 seconds, so the button alone cannot end a
                    // recording shorter than that.
                    if (mDurationSeconds >= 10 && mStopRecordButton.Visibility == ViewStates.Gone)
                    {
                        Logger.Info("Waiting time to show stop record button elapsed!");
                        mStopRecordButton.Visibility = ViewStates.Visible;
                    }

                    // Hard cap at 60 seconds. FinishRecordingAsync stops the timer before anything
                    // else, so later ticks return early instead of finishing twice.
                    if (mDurationSeconds >= 60)
                    {
                        this.FinishRecordingAsync();
                        var errMessage = string.Format(
                            GetString(Resource.String.ecg_max_recording_time_expired),
                            60);
                        UIHelper.ShowSnackbar(this, errMessage);
                    }
                });

            };
            mDurationTimer.Start();
        }
        /// <summary>
        /// A positive requiredSeconds, as from the voice command, fixes the length. The default of
        /// -1 starts with 60 and shows a dialog whose 10, 30 or 60 buttons overwrite seconds, which
        /// the tick closure reads. Counting starts before the dialog is answered: choosing 30 while
        /// mDurationSeconds is 4 still finishes the recording when the counter reaches 30.
        /// </summary>
        private void StartPrefixedRecordingWithRealTime(int requiredSeconds = -1)
        {
            EcgRealTimeHelper.Instance.StartRecording = true;
            mStartRecordButton.Visibility = ViewStates.Gone;
            var seconds = 60;
            if (requiredSeconds > 0)
            {
                seconds = requiredSeconds;
            }
            var manualStop = false;

            this.mDurationTimer = new Timer
            {
                AutoReset = true,
                Interval = 1000 //1 second
            };
            this.mDurationTimer.Elapsed += (s, e) =>
            {
                mDurationSeconds++;

                RunOnUiThread(() =>
                {
                    SetDurationText(mDurationSeconds);
                    if (mDurationSeconds >= seconds)
                    {
                        FinishRecordingAsync();
                    }
                    // manualStop is set only when the dialog is closed unanswered after 3 seconds.
                    // In that case seconds stays 60, the stop button appears at 10 seconds, and at
                    // 60 seconds both checks call FinishRecordingAsync; its timer guard makes the
                    // second call return.
                    if (manualStop && mDurationSeconds >= 10)
                    {
                        mStopRecordButton.Visibility = ViewStates.Visible;
                    }
                    if (manualStop && mDurationSeconds >= 60)
                    {
                        FinishRecordingAsync();
                        var errMessage = string.Format(
                            GetString(Resource.String.ecg_max_recording_time_expired),
                            60);
                        UIHelper.ShowSnackbar(this, errMessage);
                    }
                });

            };
            this.mDurationTimer.Start();

            if (requiredSeconds < 0)
            {
                var dialog = UIHelper.ShowQuestion(this, GetString(Resource.String.question_ecg_duration), null,
                    (s, e) => { seconds = 10; }, (s, e) => { seconds = 30; },
                    "10 " + GetString(Resource.String.seconds),
                    "30 " + GetString(Resource.String.seconds),
                    (s, e) => { seconds = 60; }, "60 " + GetString(Resource.String.seconds)
                );
                // After 3 seconds an unanswered dialog is dismissed and the recording switches to
                // manual stop with the 60-second cap.
                new Handler().PostDelayed(() =>
                {
                    if (dialog.IsShowing)
                    {
                        dialog.Dismiss();
                        manualStop = true;
                    }
                }, 3000);

            }
        }
        /// <summary>
        /// Passes false to StartEcgActivityAsync, so no leading samples are trimmed here, unlike
        /// the progress-layout path, which discards its first 5 seconds.
        /// </summary>
        private async Task FinishRecordingAsync()
        {
            // The duration timer is stopped first, so neither a later tick nor the second check of
            // the same tick starts the stop and the review screen again.
            if (mDurationTimer == null || !mDurationTimer.Enabled)
                return;
            mDurationTimer.Stop();

            // The loading indicator covers the stop and the handoff; the finally block clears it
            // even when either step throws.
            this.SetLoading(true);

            try
            {
                await this.StopAsync();

                await this.StartEcgActivityAsync(false);
            }
            catch (Exception ex)
            {
                this.ManageError(ex);
            }
            finally
            {
                this.SetLoading(false);
            }
        }

        /// <summary>
        /// Each answer adds 5 seconds that CreateEcgData later trims away. The positive "10
        /// seconds" button maps to 15 and the negative "30 seconds" button maps to 35. The neutral
        /// manual button maps to -1, which means no preset end.
        /// </summary>
        private async Task StartAskingRecordTimeAsync()
        {
            Logger.Info("Enter");

            var result = await UIHelper.WaitQuestionResultTask(this, null, 
                this.GetString(Resource.String.question_ecg_duration),
                "10 " + GetString(Resource.String.seconds),
                "30 " + GetString(Resource.String.seconds),
                GetString(Resource.String.ecg_manual_recording));

            switch (result)
            {
                case QuestionResult.Positive:
                    this.StartPrefixedRecordingAsync(15);
                    break;
                case QuestionResult.Negative:
                    this.StartPrefixedRecordingAsync(35);
                    break;
                case QuestionResult.Neutral:
                    this.StartPrefixedRecordingAsync(-1);
                    break;
            }
        }

        /// <summary>
        /// Only AcquireDataAsync runs on this path; nothing is parsed or drawn live. For the first
        /// 5 ticks no progress is shown. After that the text reports elapsed minus 5 of total minus
        /// 5: with 15, tick 6 shows 1 of 10, and tick 15 reaches recordingTime and hands off. In
        /// manual mode recordingTime is int.MaxValue, so the stop button (after tick 15) or the cap
        /// at tick 65, which is 60 shown seconds, ends it.
        /// </summary>
        private async Task StartPrefixedRecordingAsync(int seconds = -1)
        {
            Logger.Info("Enter");

            var progressBar = FindViewById<ProgressBar>(Resource.Id.ecg_progress_measurement);
            // A progress bar maximum of 0 for manual mode, since no end is known in advance.
            progressBar.Max = seconds != -1 ? seconds : 0;
            progressBar.Progress = 0;
            this.mPrefixedRecProgressText.Text =
                $"{this.GetString(Resource.String.usb_reading_data_from)} {"ECG Live Capture"}...";
            var stopButton = FindViewById<Button>(Resource.Id.stop_button);
            // The stop button uses the default skip, so the 5 warm-up seconds are trimmed just as
            // on a timed finish.
            stopButton.Click += (s, e) =>
            {
                this.StartEcgActivityAsync();
            };

            await Task.Run(() =>
            {
                var manualStop = seconds == -1;
                var recordingTime = !manualStop ? seconds : Int32.MaxValue;

                int elapsedTimeSec = 0;

                mPrefixedRecordTimer = new Timer(1000);
                mPrefixedRecordTimer.Elapsed += (s, e) =>
                {

                    Logger.Debug("Elapsed!");
                    if (++elapsedTimeSec > 5)
                    {
                        RunOnUiThread(() =>
                        {
                            progressBar.Progress = elapsedTimeSec;
                            if (!manualStop)
                            {
                                this.mPrefixedRecProgressText.Text =
                                    $"{GetString(Resource.String.acquired)} {elapsedTimeSec - 5:0} {GetString(Resource.String.of)} {recordingTime - 5:0} {GetString(Resource.String.seconds)}...";
                            }
                            else
                            {
                                this.mPrefixedRecProgressText.Text =
                                    $"{GetString(Resource.String.acquired)} {elapsedTimeSec - 5:0} {GetString(Resource.String.seconds)}...";
                            }
                        });
                    }

                    // StartEcgActivityAsync stops mPrefixedRecordTimer first, because the
                    // live-view preference is off on this path.
                    if (elapsedTimeSec >= recordingTime)
                    {
                        StartEcgActivityAsync();
                    }
                    else if (elapsedTimeSec >= 65)
                    {
                        RunOnUiThread(() =>
                        {
                            var errMessage = string.Format(
                                GetString(Resource.String.ecg_max_recording_time_expired),
                                60);
                            UIHelper.ShowToast(this, errMessage);
                        });
                        StartEcgActivityAsync();
                    }
                    if (manualStop && elapsedTimeSec > 15)
                    {
                        RunOnUiThread(() => { stopButton.Visibility = ViewStates.Visible; });
                    }
                };

                //Start acquiring data and show them in current view
                EcgRealTimeHelper.Instance.StartRecording = true;
                this.mTasks.Clear();
                this.mTasks.Add(this.DataParser.AcquireDataAsync());
                // Not awaited, but the acquisition task stays in mTasks, so ResetAsync still waits
                // for it to finish.
                Task.WhenAll(mTasks.AsParallel().Select(async task => await task));

                //Start measure timer
                mStarted = true;
                mPrefixedRecordTimer.Start();
            });
        }

        /// <summary>
        /// Order matters. The prefixed timer is stopped, the tasks are cancelled and awaited, and
        /// only then are the collected bytes parsed on a background thread. The result is stored on
        /// the helper singleton rather than in the intent; the intent carries only the boolean
        /// extra set to true.
        /// </summary>
        private async Task StartEcgActivityAsync(bool skipFirstSeconds = true)
        {
            Logger.Info("Enter");

            if (UserPreferences.Instance.EcgShowRealTime == Enable.No)
            {
                mPrefixedRecordTimer?.Stop();
            }

            await this.ResetAsync();

            await Task.Run(() => { EcgRealTimeHelper.Instance.EcgData = this.CreateEcgData(skipFirstSeconds); });

            var intent = new Intent(this, typeof(EcgActivity));
            intent.PutExtra(EcgActivity.INTENT_ECG_DATA_FROM_REAL_TIME_KEY, true);
            this.StartActivity(intent);
            this.Finish();
        }

        /// <summary>
        /// Waits 4 seconds, then checks once per second. When LeadsIndex has reached 5000, it
        /// computes the BPM from Leads under LeadLockObject, passing 1000, and resets LeadsIndex to
        /// 0, so each later value needs another 5000 samples. Exceptions are logged and the loop
        /// continues. Cancellation is only seen between sleeps, so ResetAsync may wait up to about
        /// a second for this task.
        /// </summary>
        private Task CalculateBpmAsync()
        {
            return Task.Run(() =>
            {
                Logger.Info("Enter");

                var ecgQrsDetectionHelper = new EcgQrsDetectionHelper();

                Thread.Sleep(4000);

                while (!EcgRealTimeHelper.Instance.CancellationTokenSource.IsCancellationRequested)
                {
                    if (EcgRealTimeHelper.Instance.LeadsIndex >= 5000)
                    {
                        try
                        {
                            lock (EcgRealTimeHelper.Instance.LeadLockObject)
                            {
                                var bpm = ecgQrsDetectionHelper.CalculateBpm(EcgRealTimeHelper.Instance.Leads,
                                    1000);

                                EcgRealTimeHelper.Instance.LeadsIndex = 0;

                                this.RunOnUiThread(() => { this.SetBpmText(bpm); });
                            }
                        }
                        catch (Exception exc)
                        {
                            Logger.Warn("Error during the calculation of BPM -->>", exc);
                        }
                    }

                    Thread.Sleep(1000);
                }

                Logger.Info("Operation completed/cancelled");
            });
        }

        /// <summary>
        /// ResetAsync runs first so no task is still writing. Recorded data is discarded only when
        /// a recording was flagged and the user cancelled through back. Setting mDurationTimer to
        /// null here makes any later FinishRecordingAsync call return at its guard.
        /// </summary>
        protected async Task StopAsync()
        {
            Logger.Info("Enter");

            await this.ResetAsync();

            if (EcgRealTimeHelper.Instance.StartRecording
                && mOperationCancelled)
            {
                Logger.Debug("Clear record data!");
                EcgRealTimeHelper.Instance.ClearRecordData();
            }

            if (UserPreferences.Instance.EcgShowRealTime == Enable.Yes)
            {
                mShowRecordButtonTimer.Stop();
                mStartRecordButton.Visibility = ViewStates.Gone;
                mStopRecordButton.Visibility = ViewStates.Gone;
                mStarted = false;
                if (mDurationTimer != null)
                {
                    this.mDurationTimer.Stop();
                    this.mDurationTimer = null;
                    this.mDurationSeconds = 0;
                    // After the awaits this may run off the UI thread, so the text reset is posted
                    // to the UI thread.
                    RunOnUiThread(() =>
                    {
                        SetDurationText(0);
                    });                    
                }                
            } else
            {
                mPrefixedRecordTimer?.Stop();
            }

            Clear();
        }

        /// <summary>
        /// The view is reset with the current settings while the helper's PauseDraw flag is set,
        /// then the flag is cleared and the zoom text refreshed.
        /// </summary>
        protected void Restart()
        {
            Logger.Info("Enter");

            EcgRealTimeHelper.Instance.PauseDraw = true;
            mEcgRealTimeView.Reset(this.mSettings);
            EcgRealTimeHelper.Instance.PauseDraw = false;

            this.SetZoomPercentageText();
        }

        /// <summary>
        /// Cancels the shared token, then polls mTasks every 10 ms on a pool thread until all are
        /// complete, with no timeout. The helper is cleared only after that, and counter logs the
        /// approximate wait in milliseconds.
        /// </summary>
        private async Task ResetAsync()
        {
            Logger.Info("Enter");

            await Task.Run(() =>
            {
                EcgRealTimeHelper.Instance.CancellationTokenSource.Cancel();

                var counter = 0;
                while (!this.mTasks.All(t => t.IsCompleted))
                {
                    Logger.Debug("The tasks are running. Waiting for 10 ms");
                    Thread.Sleep(10);
                    counter += 10;
                }

                Logger.Debug("All tasks cancelled after {0} ms of waiting", counter);
                EcgRealTimeHelper.Instance.Clear();
            });
        }

        /// <summary>
        /// Parses every raw byte collected by the helper. When skipping, it removes 5 seconds of
        /// samples from each wave: at 500 samples per second, 2500 are dropped, and a 10000-sample
        /// wave keeps 7500. A wave shorter than the skip ends up empty. The trimmed waves are then
        /// converted to bytes for the measurement, which is stamped with the current time.
        /// </summary>
        private EcgData CreateEcgData(bool skipFirstSeconds = true)
        {
            Logger.Info("Enter");

            var result = DataParser.ParseData(EcgRealTimeHelper.Instance.FullRawDataBytes);

            if (skipFirstSeconds)
            {
                var samplesToSkip = 5 * result.SamplesPerSecond;

                Logger.Debug("Samples to skip: {0}", samplesToSkip);
                Logger.Debug("Samples before skip: {0}", result.NumberOfSamples);

                for (var i = 0; i < result.Waves.Length; i++)
                {
                    result.Waves[i] = result.Waves[i]
                        .Skip(samplesToSkip)
                        .Take(result.Waves[i].Length - samplesToSkip)
                        .ToArray();
                }

                result.NumberOfSamples -= samplesToSkip;
            }

            var restMultipart = new RestMultipart()
            {
                DateTime = DateTime.Now,
                Data = this.ConvertWavesToBytes(result.Waves)
            };

            result.Measurement = Measurement.CreateEcgMeasurement(DateTime.Now, restMultipart, 0);
            result.RecordingDateTime = DateTime.Now;
            
            Logger.Debug("Samples after skip: {0}", result.NumberOfSamples);

            return result;
        }

        /// <summary>
        /// The async handler is not awaited. The base back behaviour runs only after StopAsync
        /// completes, so the screen stays until the tasks are stopped.
        /// </summary>
        public override void OnBackPressed()
        {
            this.DoOnBackPressedAsync();
        }

        private async Task DoOnBackPressedAsync()
        {
            Logger.Info("Enter");

            if (this.mStarted)
            {
                // Set before stopping so StopAsync discards the partial recording.
                this.mOperationCancelled = true;
                await StopAsync();
            }

            base.OnBackPressed();
        }

        /// <inheritdoc />
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum]Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Only the first result is checked, since this request asks for the single RecordAudio
            // permission.
            if (requestCode == RECORD_AUDIO_PERMISSION_REQUEST && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
            {
                this.mSpeechHelper?.StartSpeechRecognizer();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        #endregion
    }
}
