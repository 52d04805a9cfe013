/*
 * Classifies a value as below, within or above a matching range.
 */
namespace garderen.Domain
{
    public enum OutOfRangeType
    {
        Below,
        Normal,
        Above
    }
}
