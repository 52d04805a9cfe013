/*
 * Wraps Android speech recognition and text-to-speech for one Activity, passing recognized phrases
 * to one callback and finished utterance ids to another. Initialize creates whichever of the
 * recognizer and the TTS engine is missing and records the music stream volume;
 * StartSpeechRecognizer mutes that stream while listening starts, and OnReadyForSpeech or OnError
 * restores it. PlayTextToSpeech stops listening before speaking but keeps the listening flag set.
 * Shutdown destroys both engines, after which StartSpeechRecognizer rebuilds them through
 * Initialize.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Speech;
using Android.Speech.Tts;
using Android.App;
using Android.Runtime;
using Android.Widget;
using garderen.Helpers;
using AudioManager = Android.Media.AudioManager;

namespace garderen.Droid.Helpers
{
    public class SpeechHelper : UtteranceProgressListener, TextToSpeech.IOnInitListener, IRecognitionListener
    {
        private readonly Activity mContext;
        TextToSpeech tts;
        SpeechRecognizer mSpeechRecognizer;
        Intent mSpeechRecognizerIntent;
        AudioManager mAudioManager;
        readonly Action<IList<string>> mResultsAction;
        readonly Action<string> mTtsSpeakCompleted;
        readonly bool mRestartSpeechRecognizerOnError;
        bool mSpeechRecognizerListening;
        /// <summary>
        /// Captured at each Initialize; unmuting writes back this saved value rather than reading
        /// the current one.
        /// </summary>
        int mStreamVolume;

        public SpeechHelper(Activity context, Action<IList<string>> speechRecognizerResultsAction, Action<string> ttsSpeakCompleted,
            bool restartSpeechRecognizerOnError = true)
        {
            mContext = context;
            mResultsAction = speechRecognizerResultsAction;
            mTtsSpeakCompleted = ttsSpeakCompleted;
            mRestartSpeechRecognizerOnError = restartSpeechRecognizerOnError;
            Initialize();
        }

        public void Initialize()
        {
            Logger.Info("Enter");

            mAudioManager = (AudioManager)mContext.GetSystemService(Context.AudioService);
            mStreamVolume = mAudioManager.GetStreamVolume(Stream.Music);
            Logger.Info("Current music audio volume: {0}", mStreamVolume);

            if (mSpeechRecognizer == null)
            {
                mSpeechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(mContext);
                // This object receives the recognizer callbacks; the intent asks for free-form
                // recognition and names this package as the caller.
                mSpeechRecognizer.SetRecognitionListener(this);
                mSpeechRecognizerIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                mSpeechRecognizerIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                mSpeechRecognizerIntent.PutExtra(RecognizerIntent.ExtraCallingPackage, mContext.PackageName);
            }

            if (tts == null)
            {
                // Engine setup is asynchronous and ends in OnInit.
                tts = new TextToSpeech(mContext, this);
            }
            Logger.Info("Init completed!");
        }

        public void Shutdown()
        {
            Logger.Info("Enter");

            try
            {
                if (mSpeechRecognizer != null)
                {
                    // Nulling the field after Destroy makes the next StartSpeechRecognizer call
                    // Initialize.
                    mSpeechRecognizer.Destroy();
                    mSpeechRecognizer = null;
                }

                if (tts != null)
                {
                    // The tts field is cleared, so StartSpeechRecognizer rebuilds the engine.
                    tts.Shutdown();
                    tts = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error during shotdown");
            }
        }

        public void StartSpeechRecognizer()
        {
            Logger.Info("Enter");

            // Either engine missing, for example after Shutdown, triggers Initialize, which
            // creates only the missing ones.
            if (mSpeechRecognizer == null || tts == null)
            {
                Initialize();
            }

            // SpeechRecognizer must be driven from the main thread, so starting, the flag and the
            // mute all run via RunOnUiThread.
            mContext.RunOnUiThread(() =>
            {
                mSpeechRecognizer.StartListening(mSpeechRecognizerIntent);
                mSpeechRecognizerListening = true;
                MuteAudio(true);
            });
        }

        public void StopSpeechRecognizer(bool setFlag = true)
        {
            if (mSpeechRecognizer != null)
            {
                mContext.RunOnUiThread(() =>
                {
                    mSpeechRecognizer.StopListening();
                    if (setFlag)
                    {
                        // With setFlag false the flag stays true even though listening stops;
                        // PlayTextToSpeech uses this form.
                        mSpeechRecognizerListening = false;
                    }
                });
            }
        }

        public void PlayTextToSpeech(string text, string utteranceId = null)
        {
            Logger.Info("Enter");
            if (mSpeechRecognizerListening)
            {
                StopSpeechRecognizer(false);
            }
            mContext.RunOnUiThread(() =>
            {
                // Flush drops any utterance still queued or playing; the utteranceId is what
                // OnDone later hands back. After Shutdown nothing is spoken until a restart.
                tts?.Speak(text, QueueMode.Flush, null, utteranceId);
            });
        }

        private void MuteAudio(bool mute)
        {
            // Flag 0 changes the volume without showing the system volume UI.
            mAudioManager.SetStreamVolume(Stream.Music, mute ? 0 : mStreamVolume, 0);
        }

        #region TextToSpeech.IOnInitListener

        /// <summary>
        /// Runs for any status: sets the language from the configuration locale and registers this
        /// object so later utterances report to OnDone.
        /// </summary>
        public void OnInit([GeneratedEnum] OperationResult status)
        {
            tts.SetLanguage(mContext.Resources.Configuration.Locale);
            tts.SetOnUtteranceProgressListener(this);
        }

        #endregion // TextToSpeech.IOnInitListener

        #region IRecognitionListener

        public void OnBeginningOfSpeech()
        {
        }

        public void OnBufferReceived(byte[] buffer)
        {
        }

        public void OnEndOfSpeech()
        {
        }

        /// <summary>
        /// Only no-match and timeout errors restart listening, keeping the recognizer in a
        /// continuous loop; other errors end it. Either way the music volume muted at the start is
        /// restored, as an error may come before OnReadyForSpeech.
        /// </summary>
        public void OnError([GeneratedEnum] SpeechRecognizerError error)
        {
            Logger.Debug("Enter");

            MuteAudio(false);
            if (mRestartSpeechRecognizerOnError)
            {
                if (error == SpeechRecognizerError.NoMatch || error == SpeechRecognizerError.SpeechTimeout)
                {
                    // Restarting goes through StartSpeechRecognizer, which mutes the stream again.
                    StartSpeechRecognizer();
                }
            }
        }

        public void OnEvent(int eventType, Bundle @params)
        {
        }

        public void OnPartialResults(Bundle partialResults)
        {
        }

        public void OnReadyForSpeech(Bundle @params)
        {
            // The recognizer is ready to hear speech, so the music volume muted at start is
            // restored.
            MuteAudio(false);
        }

        public void OnResults(Bundle results)
        {
            // Hands the recognizer's candidate phrases to the results callback; if no callback was
            // given, they are dropped.
            var data = results.GetStringArrayList(SpeechRecognizer.ResultsRecognition);            
            mResultsAction?.Invoke(data);
        }

        public void OnRmsChanged(float rmsdB)
        {
        }

        #endregion // IRecognitionListener

        #region UtteranceProgressListener

        public override void OnDone(string utteranceId)
        {
            mTtsSpeakCompleted?.Invoke(utteranceId);
        }

        public override void OnError(string utteranceId)
        {
        }

        public override void OnStart(string utteranceId)
        {
        }

        #endregion // UtteranceProgressListener
    }
}
