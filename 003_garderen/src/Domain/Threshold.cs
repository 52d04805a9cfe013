/*
 * A min and max pair that Measurement builds from normal range items.
 */
namespace garderen.Domain
{
    public class Threshold
    {
        public decimal Min { get; set; }

        public decimal Max { get; set; }
    }
}
