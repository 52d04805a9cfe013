using System;

namespace garderen.Droid.Utility
{
    /// <summary>
    /// Passing progress number from the Export Service to the Activity.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>Progress value.</summary>
        public int Progress { get; private set; }

        /// <summary>Progress max value.</summary>
        public int Max { get; private set; }

        /// <summary>
        /// Progress is the current step and Max the total, for example 3 of 10 pages.
        /// </summary>
        public ProgressEventArgs(int progress, int max)
        {
            Progress = progress;
            Max = max;
        }
    }
}
