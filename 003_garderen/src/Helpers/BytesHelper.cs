/*
 * Converts between hex text, byte arrays and 16-bit integers for the protocol helpers. The integer
 * methods rely on BitConverter, so their byte order follows the host.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace garderen.Helpers
{
    public class BytesHelper
    {
        /// <summary>
        /// Spaces are removed, then each pair of characters is parsed as one hex byte: "0A 1B"
        /// gives [0x0A, 0x1B]. An odd digit count makes the last Substring throw.
        /// </summary>
        public static byte[] HexStringToBytes(string value)
        {
            value = value.Replace(" ", "");

            return Enumerable.Range(0, value.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(value.Substring(x, 2), 16)).ToArray<byte>();
        }

        public static string BytesToHexString(byte[] value)
        {
            var list = new List<string>();
            foreach (var v in value)
            {
                list.Add(ByteToHexString(v));
            }

            return string.Join(" ", list);
        }

        public static string ByteToHexString(byte value)
        {
            return value.ToString("X2");
        }

        /// <summary>
        /// "X4" gives four hex digits, most significant first, so 30 gives 00 1E; reversing yields
        /// 1E 00. Negative values come out in two's complement: -1 gives FF FF.
        /// </summary>
        public static byte[] ShortToHexBytes(short value, bool isLittleEndian = false)
        {
            var bytesValue = HexStringToBytes(value.ToString("X4"));
            if (isLittleEndian)
            {
                Array.Reverse(bytesValue);
            }

            return bytesValue;
        }

        /// <summary>
        /// Reads two host-order bytes at startIndex and moves startIndex past them, ready for the
        /// next read.
        /// </summary>
        public static short BytesToShort(byte[] value, ref int startIndex)
        {
            var ret = BitConverter.ToInt16(value, startIndex);
            startIndex = startIndex + 2;

            return ret;
        }

        public static byte[] UShortToBytes(ushort value)
        {
            return BitConverter.GetBytes(value);
        }

        public static ushort BytesToUShort(byte[] value)
        {
            return BitConverter.ToUInt16(value, 0);
        }
    }
}
