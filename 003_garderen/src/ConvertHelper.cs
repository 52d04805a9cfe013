namespace garderen
{
	/// <summary>
	/// Medical unit conversions in decimal. Each pair of methods uses one factor, multiplying one
	/// way and dividing the other, so a round trip returns the input up to decimal rounding.
	/// </summary>
	public static class ConvertHelper
	{
		private static decimal TEMPERATURE_FACTOR = 1.8m;
		private static decimal TEMPERATURE_CONSTANT = 32.0m;
		/// <summary>
		/// mmol/L equals mg/dL times this factor, e.g. 100 mg/dL gives 5.55 mmol/L.
		/// </summary>
		private static decimal GLUCOSE_FACTOR = 0.0555m;
		/// <summary>
		/// mmol/L equals mg/dL times this factor, e.g. 200 mg/dL gives 5.18 mmol/L.
		/// </summary>
		private static decimal CHOLESTEROL_FACTOR = 0.0259m;
		private static decimal WEIGHT_KG_LB_FACTOR = 2.20462m; 
		private static decimal WEIGHT_KG_ST_FACTOR = 0.157473m;
		private static decimal MMHG_KPA_FACTOR = 0.13332239m;
		private static decimal HEIGHT_METERS_INCHES_FACTOR = 39.3701m;

		// convert temperature fahrenheit to celsius
		public static decimal FahrenheitToCelsius(decimal value) {
			// Subtract first, then divide, e.g. 98.6 F gives 37 C.
			return (value - TEMPERATURE_CONSTANT) / TEMPERATURE_FACTOR;
		}

		// convert temperature celsius to fahrenheit
		public static decimal CelsiusToFahrenheit(decimal value) {
			return value * TEMPERATURE_FACTOR + TEMPERATURE_CONSTANT;
		}

		// convert glucose millimoles per litre to milligrams per decilitre
		public static decimal GlucoseMillimolesPerLitreToMilligramsPerDecilitre(decimal value) {
			return value / GLUCOSE_FACTOR;
		}

		// convert glucose milligrams per decilitre to millimoles per litre
		public static decimal GlucoseMilligramsPerDecilitreToMillimolesPerLitre(decimal value) {
			return value * GLUCOSE_FACTOR;
		}

		// convert cholesterol millimoles per litre to milligrams per decilitre
		public static decimal CholesterolMillimolesPerLitreToMilligramsPerDecilitre(decimal value) {
			return value / CHOLESTEROL_FACTOR;
		}

		// convert cholesterol milligrams per decilitre to millimoles per litre
		public static decimal CholesterolMilligramsPerDecilitreToMillimolesPerLitre(decimal value) {
			return value * CHOLESTEROL_FACTOR;
		}

		// convert weight kilograms to pounds
		public static decimal KilogramsToPounds(decimal value) {
			return value * WEIGHT_KG_LB_FACTOR;
		}

		// convert weight pounds to kilograms
		public static decimal PoundsToKilograms(decimal value) {
			return value / WEIGHT_KG_LB_FACTOR;
		}

		// convert weight kilograms to stones
		public static decimal KilogramsToStones(decimal value) {
			return value * WEIGHT_KG_ST_FACTOR;
		}

		// convert weight stones to kilograms
		public static decimal StonesToKilograms(decimal value) {
			return value / WEIGHT_KG_ST_FACTOR;
		}

		// convert mmHg to kPA
		public static decimal MMHgToKPA(decimal value) {
			return value * MMHG_KPA_FACTOR;
		}

		// convert kPA to mmHg
		public static decimal KPAToMMHg(decimal value) {
			return value / MMHG_KPA_FACTOR;
		}

		// convert height meters to inches
		public static decimal MetersToInches(decimal value) {
			return value * HEIGHT_METERS_INCHES_FACTOR;
		}

		// convert height inches to meters
		public static decimal InchesToMeters(decimal value) {
			return value / HEIGHT_METERS_INCHES_FACTOR;
		}
	}
}
