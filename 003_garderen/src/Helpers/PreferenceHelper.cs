/*
 * Wraps an injected IPreferenceService that stores strings, integers and booleans by key, and
 * defines the key names used across the app. The service is a static property set from outside,
 * and the lazily created singleton only forwards each get and set to it. All callers therefore
 * share one store, whether they go through Instance or use Service directly as OfflineHelper does.
 * Service must be set before any access.
 */
using garderen.Interfaces;

namespace garderen.Helpers
{
	public class PreferenceHelper
	{
		/// <summary>
		/// Static and shared, so assigning a new service redirects every later read and write,
		/// including those made through Instance.
		/// </summary>
		public static IPreferenceService Service { get; set; }

		#region Singleton
		/// <summary>
		/// The private constructor makes Instance the only way to get an object, and that object
		/// holds no state of its own.
		/// </summary>
		PreferenceHelper() { }

		private static PreferenceHelper _instance;
		public static PreferenceHelper Instance
		{
			get
			{
				// Created on first access and reused afterwards.
				if (_instance == null)
				{
					_instance = new PreferenceHelper();
				}
				return _instance;
			}
		}
		#endregion

		public const string KEY_USERNAME                     = "SHARED_PREFERENCES_USERNAME";
		public const string KEY_PASSWORD                     = "SHARED_PREFERENCES_PASSWORD";
		public const string KEY_REMEMBER_ME                  = "SHARED_PREFERENCES_REMEMBER_ME";
		public const string KEY_ECG_TYPES                    = "SHARED_PREFERENCES_ECG_TYPES";
		public const string KEY_ECG_SHOW_REAL_TIME           = "SHARED_PREFERENCES_ECG_SHOW_REAL_TIME";
		public const string KEY_ABPM_TYPES                   = "SHARED_PREFERENCES_ABPM_TYPES";
		public const string KEY_ECG_WARNING_ENABLE           = "SHARED_PREFERENCES_ECG_WARNING_ENABLE";
		public const string KEY_LANGUAGE                     = "SHARED_PREFERENCES_LANGUAGE";
		public const string KEY_TEMPERATURE_UNIT             = "SHARED_PREFERENCES_TEMPERATURE_UNIT";
		public const string KEY_GLUCOSE_AND_CHOLESTEROL_UNIT = "SHARED_PREFERENCES_GLUCOSE_AND_CHOLESTEROL_UNIT";
		public const string KEY_WEIGHT_UNIT                  = "SHARED_PREFERENCES_WEIGHT_UNIT";
		public const string KEY_IMAGE_AS_STRING              = "SHARED_PREFERENCES_IMAGE_AS_STRING";
		public const string KEY_MEASUREMENT_CATEGORY_PREFIX  = "SHARED_PREFERENCES_MEASUREMENT_CATEGORY_";
        /// <summary>
        /// The two prefix keys end in an underscore, so a suffix appended to them forms a separate
        /// key.
        /// </summary>
        public const string KEY_BLE_DEVICE_PREFIX            = "SHARED_PREFERENCES_BLE_DEVICE_PREFIX_";
        public const string KEY_SERVER_URL                   = "SHARED_PREFERENCES_SERVER_URL";
        public const string KEY_EXPORT_PDF_NOTIFICATION_COUNT = "SHARED_PREFERENCES_EXPORT_PDF_NOTIFICATION_COUNT";
        public const string KEY_CURRENT_WORKING_GROUP        = "SHARED_PREFERENCES_CURRENT_WORKING_GROUP";

		/// <summary>
		/// The default is handed to Service, which decides what to return for a missing key.
		/// </summary>
		public string GetString(string key, string defaultValue = null)
		{
			return Service.GetString(key, defaultValue);
		}

		public void SetString(string key, string value)
		{
			Service.SetString(key, value);
		}

		public int GetInteger(string key, int defaultValue = 0)
		{
			return Service.GetInteger(key, defaultValue);
		}

		public void SetInteger(string key, int value)
		{
			Service.SetInteger(key, value);
		}


		public bool GetBoolean(string key, bool defaultValue = false)
		{
			return Service.GetBoolean(key, defaultValue);
		}

		public void SetBoolean(string key, bool value)
		{
			Service.SetBoolean(key, value);
		}
	}
}
