/*
 * Formats an export can use: PDF or SCP.
 */
namespace garderen.Droid.Helpers {
    public enum ExportFormat {
        PDF,
        SCP
    }
}
