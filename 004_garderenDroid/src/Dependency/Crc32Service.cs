/*
 * Computes a CRC-32 checksum of a whole byte array with the Java zip checksum class. The 32-bit
 * result is returned in a long.
 */
using Java.Util.Zip;
using garderen.Interfaces;

namespace garderen.Droid.Dependency
{
    public class Crc32Service : ICrc32
    {
        public long Crc32(byte[] bytes)
        {
            IChecksum checksum = new CRC32();
            checksum.Update(bytes, 0, bytes.Length);

            return checksum.Value;
        }
    }
}
