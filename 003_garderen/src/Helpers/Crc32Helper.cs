/*
 * Delegates to the ICrc32 held in Service and returns 0 when none is set, so a zero result can
 * also mean that no service was set.
 */
using garderen.Interfaces;

namespace garderen.Helpers
{
    public static class Crc32Helper
    {
        public static ICrc32 Service { get; set; }

        public static long Crc32(byte[] value)
        {
            if (Service != null)
            {
                return Service.Crc32(value);
            }

            return 0L;
        }
    }
}
