/*
 * Holds one ECG data object in a static property anyone can replace.
 */
using garderen.Domain;

namespace garderen.Droid.Helpers
{
    public static class EcgResultHelper
    {
        public static EcgData EcgMetadata { get; set; }
    }
}
