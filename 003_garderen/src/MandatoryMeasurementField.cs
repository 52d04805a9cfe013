namespace garderen
{
	/// <summary>
	/// A rule naming the measurement types a category must hold
	/// </summary>
	public class MandatoryMeasurementField {
		/// <summary>
		/// Names a category and the type ids whose presence is combined by the given logical
		/// operator.
		/// </summary>
		public string MeasurementCategoryCode { get; set; }

		public LogicalOperators LogicalOperator { get; set; }

		public string[] MeasurementTypeIDs { get; set; }

		public MandatoryMeasurementField() {
		}

		public MandatoryMeasurementField(string measurementCategoryCode, LogicalOperators logicalOperator, string[] measurementTypeIDs) {
			MeasurementCategoryCode = measurementCategoryCode;
			LogicalOperator = logicalOperator;
			MeasurementTypeIDs = measurementTypeIDs;
		}
	}
}
