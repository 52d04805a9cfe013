namespace garderen.Helpers
{
    public static class Crc8Helper
    {
        /// <summary>
        /// CRC-8 with polynomial x^8 + x^2 + x + 1 (0x07), start value 0, no reflection: the check
        /// byte of the commands sent to the 12-lead USB dongle.
        /// </summary>
        public static byte Crc8(byte[] data)
        {
            byte crc = 0;
            foreach (var value in data)
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }
            return crc;
        }
    }
}
