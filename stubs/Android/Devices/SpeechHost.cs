// Part of the Android host stand-in, for runs: what the phone's text-to-speech engine said, and
// the user speaking to the listening speech recognizer.
using System.Collections.Generic;
using Android.Speech;

namespace Android.Devices
{
    public static class SpeechHost
    {
        static readonly List<string> spoken = new List<string>();

        /// <summary>The texts spoken by TextToSpeech.Speak, oldest first.</summary>
        public static IReadOnlyList<string> Spoken { get { lock (spoken) return spoken.ToArray(); } }

        internal static void Speak(string text) { lock (spoken) spoken.Add(text); }

        internal static SpeechRecognizer Listening { get; set; }

        /// <summary>True while a speech recognizer listens.</summary>
        public static bool IsListening => Listening != null;

        /// <summary>The user says text: the listening recognizer reports it as its one result. False when none listens.</summary>
        public static bool Say(string text)
        {
            var recognizer = Listening;
            if (recognizer == null) return false;
            Listening = null;
            recognizer.Hear(text);
            return true;
        }

        /// <summary>The listening recognizer fails with the error (no match, time-out). False when none listens.</summary>
        public static bool Fail(SpeechRecognizerError error)
        {
            var recognizer = Listening;
            if (recognizer == null) return false;
            Listening = null;
            recognizer.Fail(error);
            return true;
        }

        /// <summary>Forgets what was spoken and any listening recognizer.</summary>
        public static void Reset() { lock (spoken) spoken.Clear(); Listening = null; }
    }
}
