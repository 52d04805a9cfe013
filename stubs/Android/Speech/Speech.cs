// Stand-in of Android.Speech and Android.Speech.Tts for the Android host stand-in: the recognizer
// gets ready and hears nothing, the engine reports each utterance done on the binder thread.
using System;
using Android.App;
using Android.Content;
using Android.Devices;
using Android.OS;

namespace Android.Speech
{
    public enum SpeechRecognizerError { SpeechTimeout = 6, NoMatch = 7 }

    public interface IRecognitionListener
    {
        void OnBeginningOfSpeech();
        void OnBufferReceived(byte[] buffer);
        void OnEndOfSpeech();
        void OnError(SpeechRecognizerError error);
        void OnEvent(int eventType, Bundle @params);
        void OnPartialResults(Bundle partialResults);
        void OnReadyForSpeech(Bundle @params);
        void OnResults(Bundle results);
        void OnRmsChanged(float rmsdB);
    }

    public class RecognizerIntent : Java.Lang.Object
    {
        RecognizerIntent() { }
        public static string ActionRecognizeSpeech => "android.speech.action.RECOGNIZE_SPEECH";
        public static string ExtraCallingPackage => "calling_package";
        public static string ExtraLanguageModel => "android.speech.extra.LANGUAGE_MODEL";
        public static string LanguageModelFreeForm => "free_form";
    }

    public class SpeechRecognizer : Java.Lang.Object
    {
        IRecognitionListener listener;
        bool destroyed;

        SpeechRecognizer() { }

        public static string ResultsRecognition => "results_recognition";

        public static SpeechRecognizer CreateSpeechRecognizer(Context context) => new SpeechRecognizer();

        public void SetRecognitionListener(IRecognitionListener listener) => this.listener = listener;

        /// <summary>Listens; ready is reported on the UI loop.</summary>
        public void StartListening(Intent recognizerIntent)
        {
            // Only OnReadyForSpeech ever follows here; on Android listening ends in OnResults or
            // OnError.
            if (destroyed) return;
            var l = listener;
            Host.Post(() => l?.OnReadyForSpeech(new Bundle()));
        }

        public void StopListening() { }

        public void Destroy() { StopListening(); destroyed = true; listener = null; }
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Error = -1, Success = 0 }

    public enum QueueMode { Flush = 0 }

    public enum LanguageAvailableResult { Available = 0 }

    public abstract class UtteranceProgressListener : Java.Lang.Object
    {
        public abstract void OnDone(string utteranceId);
        public abstract void OnError(string utteranceId);
        public abstract void OnStart(string utteranceId);
    }

    public class TextToSpeech : Java.Lang.Object
    {
        UtteranceProgressListener progress;
        bool shutdown;

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        /// <summary>The engine is ready at once: OnInit(Success) comes on the UI loop.</summary>
        public TextToSpeech(Context context, IOnInitListener listener)
        {
            Host.Post(() => listener?.OnInit(OperationResult.Success));
        }

        /// <summary>
        /// Every locale reports Available and is otherwise ignored.
        /// </summary>
        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc) => LanguageAvailableResult.Available;

        public OperationResult SetOnUtteranceProgressListener(UtteranceProgressListener listener) { progress = listener; return OperationResult.Success; }

        /// <summary>An utterance with an id is reported started and done on the binder thread.</summary>
        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            if (shutdown) return OperationResult.Error;
            var p = progress;
            // No audio plays, and the text and queue mode are ignored; on Android OnDone follows
            // only after the text has been spoken.
            if (utteranceId != null && p != null)
                BinderThread.Post(() => { p.OnStart(utteranceId); p.OnDone(utteranceId); });
            return OperationResult.Success;
        }

        public void Shutdown() => shutdown = true;
    }
}
