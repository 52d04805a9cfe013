/*
 * Lists the possible outcomes of trying to save a measurement.
 */
namespace garderen.Domain
{
    public enum MeasurementSaveStates
    {
        Saved,
        CannotSave,
        CannotSaveOutOfRange,
        AlreadySaved,
        SavedOffline
    }
}
