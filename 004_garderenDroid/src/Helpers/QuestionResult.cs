namespace garderen.Droid.Helpers {
    /// <summary>
    /// Used this enum together with the UIHelper.ShowQuestion method.
    /// Depending on what the user has selected to, returns one option or the other.
    /// </summary>
    public enum QuestionResult {
        /// <summary>
        /// Answer chosen in a UIHelper.ShowQuestion dialog.
        /// </summary>
        Positive,
        Negative,
        Neutral
    }
}
