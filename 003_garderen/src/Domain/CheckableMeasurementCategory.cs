/*
 * Adds a Checked flag to a measurement category, for selection lists.
 */
namespace garderen.Domain
{
    public class CheckableMeasurementCategory : MeasurementCategory
    {
        public bool Checked { get; set; }
    }
}
