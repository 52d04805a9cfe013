/*
 * Home button styles passed to Initialize, for example Back in PatientProfileActivity.
 */
namespace garderen.Droid.Activities {
    public enum HomeButtonStyles {
        None,
        Navigation,
        Back
    }
}
