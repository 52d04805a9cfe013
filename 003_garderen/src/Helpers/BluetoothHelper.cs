/*
 * Formats byte arrays as hex or binary text and maps measurement category codes to service and
 * characteristic UUID strings. It also holds the enums used for temperature site, text appearance
 * and progress. Each formatting method returns null for null or empty input rather than an empty
 * string.
 */
using System;
using System.Text;

namespace garderen.Helpers
{
    public class BluetoothHelper
    {
        /// <summary>
        /// Writes each byte as two lowercase hex digits plus a space, so [0x0A, 0xFF] gives "0a ff
        /// " with a trailing space.
        /// </summary>
        public static string ByteArrayToHexString(byte[] data)
        {


            if (data != null && data.Length > 0)
            {
                StringBuilder sb = new StringBuilder(data.Length * 2);
                foreach (byte b in data)
                {

                    sb.AppendFormat("{0:x2} ", b);

                }
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// Formats only the first length bytes, clamped to the array length. A length of zero or
        /// less gives "", while null or empty data still gives null.
        /// </summary>
        public static string ByteArrayToHexString(byte[] data, int length)
        {
            if (data != null && data.Length > 0)
            {
                if (data.Length < length)
                {
                    length = data.Length;
                }
                StringBuilder sb = new StringBuilder(data.Length * 2);
                for (int i = 0; i < length; i++)
                {
                    sb.AppendFormat("{0:x2} ", data[i]);
                }
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// Each byte becomes eight zero-padded binary digits plus a space, so 5 gives "00000101 ".
        /// </summary>
        public static string ByteArrayToBinaryString(byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                StringBuilder sb = new StringBuilder(data.Length * 2);
                foreach (byte b in data)
                {
                    sb.AppendFormat("{0} ", Convert.ToString(b, 2).PadLeft(8, '0'));
                }
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// The match is exact and case-sensitive, and unknown codes return null. BLPR, WGHT and
        /// GLCS share one service string.
        /// </summary>
        public static string BluetoothServiceByMeasurementCategory(string code)
        {
            switch (code)
            {
                case "TEMP":
                    return "00001809-0000-1000-8000-00805f9b34fb";
                case "SPO2":
                    return "cdeacb80-5235-4c07-8846-93a37ee6b86d";
                case "BLPR":
                    return "0000fff0-0000-1000-8000-00805f9b34fb";
                case "WGHT":
                    return "0000fff0-0000-1000-8000-00805f9b34fb";
                case "GLCS":
                    return "0000fff0-0000-1000-8000-00805f9b34fb";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same codes and the same null for unknown ones as the service lookup. BLPR, WGHT
        /// and GLCS again share one value.
        /// </summary>
        public static string BluetoothCharacteristicByMeasurementCategory(string code)
        {
            switch (code)
            {
                case "TEMP":
                    return "00002a1c-0000-1000-8000-00805f9b34fb";
                case "SPO2":
                    return "cdeacb81-5235-4c07-8846-93a37ee6b86d";
                case "BLPR":
                    return "0000fff4-0000-1000-8000-00805f9b34fb";
                case "WGHT":
                    return "0000fff4-0000-1000-8000-00805f9b34fb";
                case "GLCS":
                    return "0000fff4-0000-1000-8000-00805f9b34fb";
                default:
                    return null;
            }
        }

        public enum TemperatureTypes
        {
            /// <summary>
            /// Unknown is 0, and the named sites run from 0x01 to 0x09.
            /// </summary>
            Unknown = 0x00,
            Armpit = 0x01,
            Body = 0x02,
            Ear = 0x03,
            Finger = 0x04,
            Gastro = 0x05,
            Mouth = 0x06,
            Rectum = 0x07,
            Toe = 0x08,
            Tympanum = 0x09,
        } 

        /// <summary>
        /// Text appearance of a shown value: the Android style ids TextAppearanceLarge, Medium and
        /// Small (this library has no Android reference).
        /// </summary>
        public enum PositionType
        {
            Primary = 16973890,
            Secondary = 16973892,
            Tertiary = 16973894,
        }

        /// <summary>
        /// The startFrom of a progress update: -1 for a step, 0 for the final value.
        /// </summary>
        public enum ProgressType
        {
            Indeterminate = -1,
            Determinate = 0,
        }

    }
}
