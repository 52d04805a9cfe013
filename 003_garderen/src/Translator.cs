using System.Net.Http;
using garderen.Network;

namespace garderen
{
	/// <summary>
	/// Simplifies usage for translator service.
	/// </summary>
	public static class Translator
	{
		/// <summary>
		/// When unset, Translate returns the key or the default value.
		/// </summary>
		public static ITranslateService Service { get; set; }

		/// <summary>
		/// Translates specified key.
		/// </summary>
		/// <param name="key">Key.</param>
		public static string Translate(string key, string defaultValue = null) {
			string value = key;
			if (Service != null) {
				value = Service.Translate(key);
			}
			if (value == null || value == key) {
				if (defaultValue != null) {
					return defaultValue;
				}
			}

			return value;
		}
	
	}
}
