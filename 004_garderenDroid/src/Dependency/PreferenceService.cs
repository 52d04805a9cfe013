/*
 * Reads and writes simple values in the application's default shared preferences. Each call gets
 * the preferences from the application context, and each setter commits its change before
 * returning.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using garderen.Interfaces;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Dependency
{
    public class PreferenceService : IPreferenceService
	{
        public object GetContext()
        {
            Logger.Info("Enter");
            return Application.Context;
        }

        /// <summary>
        /// When the key is absent, the given default is returned, which is null unless one is
        /// passed.
        /// </summary>
        public string GetString(string key, string defaultValue = null)
        {
            Logger.Info("Key: {0}", key);
            return PreferenceManager.GetDefaultSharedPreferences(GetContext() as Context).GetString(key, defaultValue); 
        }

        public void SetString(string key, string value)
        {
            Logger.Info("Key: {0}, Value: {1}", key, value);

            // A null value removes the key instead of storing it, so a later GetString returns the
            // default. Commit writes the change synchronously.
            if(value != null)
                PreferenceManager.GetDefaultSharedPreferences(GetContext() as Context).Edit().PutString(key, value).Commit();
            else
                PreferenceManager.GetDefaultSharedPreferences(GetContext() as Context).Edit().Remove(key).Commit();
        }

        public int GetInteger(string key, int defaultValue = 0)
        {
            Logger.Info("Key: {0}", key);
            // With the usual SharedPreferences behaviour, reading a key that was stored with a
            // different type throws rather than returning the default.
            return PreferenceManager.GetDefaultSharedPreferences(GetContext() as Context).GetInt(key, defaultValue);
        }

        public void SetInteger(string key, int value)
        {
            Logger.Info("Key: {0}, Value: {1}", key, value);
            PreferenceManager.GetDefaultSharedPreferences(GetContext() as Context).Edit().PutInt(key, value).Commit();
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            Logger.Info("Key: {0}", key);
            return PreferenceManager.GetDefaultSharedPreferences(GetContext() as Context).GetBoolean(key, defaultValue);
        }

        public void SetBoolean(string key, bool value)
        {
            Logger.Info("Key: {0}, Value: {1}", key, value);
            PreferenceManager.GetDefaultSharedPreferences(GetContext() as Context).Edit().PutBoolean(key, value).Commit();
        }
    }
}
