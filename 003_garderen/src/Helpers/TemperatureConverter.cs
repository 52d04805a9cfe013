//Celsius to Fahrenheit ° F = ° C × 9/5 + 32 = 15 × 9/5 + 32 = 59

namespace garderen.Helpers
{
	public static class TemperatureConverter
	{
		/// <summary>
		/// Parses with the current culture's number format; text that is not a number throws
		/// FormatException.
		/// </summary>
		public static double CelsiusToFahrenheit (string temperatureCelsius)
		{
            return double.Parse(temperatureCelsius) * 9 / 5 + 32;
		}

        /// <summary>
        /// Example: 100 gives (100 − 32) × 5 / 9 ≈ 37.78.
        /// </summary>
        public static double FahrenheitToCelsius(string temperatureFahrenheit)
        {
            return (double.Parse(temperatureFahrenheit) - 32) * 5 / 9;
        }
	}
}
