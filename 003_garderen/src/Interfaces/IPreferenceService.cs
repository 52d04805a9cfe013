/*
 * Key-value preference store for strings, integers and booleans; each getter takes a default,
 * which is null, 0 or false when omitted.
 */
namespace garderen.Interfaces
{
    public interface IPreferenceService
    {
        object GetContext();

        string GetString(string key, string defaultValue = null);

        void SetString(string key, string value);

        int GetInteger(string key, int defaultValue = 0);

        void SetInteger(string key, int value);

        bool GetBoolean(string key, bool defaultValue = false);

        void SetBoolean(string key, bool value);
    }
}
