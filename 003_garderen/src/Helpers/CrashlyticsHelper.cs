/*
 * Defines constant key strings for the activity, fragment, exception type, exception message and
 * stack trace, so callers share identical spellings.
 */
namespace garderen.Helpers
{
    public static class CrashlyticsHelper
    {
        public const string KEY_ACTIVITY = "activity";
        public const string KEY_FRAGMENT = "fragment";
        public const string KEY_EXCEPTION_TYPE = "exception type";
        public const string KEY_EXCEPTION_MESSAGE = "exception message";
        public const string KEY_STACK_TRACE = "stack trace";
    }
}
