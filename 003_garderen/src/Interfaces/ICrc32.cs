/*
 * Declares a checksum computation over a byte array that returns a long.
 */
namespace garderen.Interfaces
{
    public interface ICrc32
    {
        long Crc32(byte[] bytes);
    }
}
