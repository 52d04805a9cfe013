/*
 * Builds and parses the byte frames exchanged with an ABPM holter device. Each Create*Command
 * method turns its input into a payload and passes it to CreateCommand, which frames it as start
 * byte, two-byte length, command code, payload and a check byte that makes all frame bytes add up
 * to zero modulo 256. IsPacketComplete tests received frames against that same rule. Times travel
 * as BCD, where decimal digits are read as hex, and 16-bit values travel in host byte order. On
 * the receive side, GetDataFromResponse cuts the payload out of a frame, and the Get* parsers read
 * time ranges, 16-bit values and 22-byte measurement records from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using garderen.Domain;

namespace garderen.Helpers
{
    public static class AbpmBorsamProtocolHelper
    {
        //Command packate
        private const byte COMMAND_START_BYTE = 0x23;//35
        /// <summary>
        /// Each command code goes in the byte after the two length bytes. The start byte 0x23 opens
        /// every frame that CreateCommand builds.
        /// </summary>
        public const byte COMMAND_CODE_START_PROGRAMMING = 0xB0;//176
        public const byte COMMAND_CODE_SET_INITIAL_INFLATE = 0x60;//96
        public const byte COMMAND_CODE_SET_CLOCK_TIME = 0xA0;//160
        public const byte COMMAND_CODE_SET_AUTO_PARA_1 = 0x61;//97
        public const byte COMMAND_CODE_SET_AUTO_PARA_2 = 0x62;//98
        public const byte COMMAND_CODE_RESET_CUSTOM_DATA = 0xD0;//208
        public const byte COMMAND_CODE_SET_CUSTOM_DATA = 0x65;//101
        public const byte COMMAND_CODE_GET_CUSTOM_DATA = 0x66;//102
        public const byte COMMAND_CODE_STOP_PROGRAMMING = 0xB1;//177
        public const byte COMMAND_CODE_GET_RECORD_NUM = 0x90;//144
        public const byte COMMAND_CODE_GET_BP_DATA_USB = 0x91;//145
        public const byte COMMAND_CODE_GET_DEVICE_ID = 0x64;//100
        public const byte COMMAND_CODE_GET_AUTO_PARA_1 = 0x68;//104
        public const byte COMMAND_CODE_GET_AUTO_PARA_2 = 0x69;//105

        /// <summary>
        /// These are the sizes of the frame fields around a payload. Start, length, code and check
        /// add up to 5, the same base that GetPacketLenght adds the payload length to.
        /// GetDataFromResponse uses these sizes to cut the payload back out.
        /// </summary>
        public const int LENGHT_START_BYTE = 1;
        public const int LENGHT_COMMAND_LEN_BYTE = 2;
        public const int LENGHT_COMMAND_CODE_BYTE = 1;
        public const int LENGHT_CHECK_CODE_BYTE = 1;
        public const int LENGHT_SN_CUR_CNT_BYTES = 4;

        /// <summary>
        /// The text is parsed as an unsigned 16-bit number, so non-numeric text or a value above
        /// 65535 throws. For "180" on a little-endian host, the payload is B4 00 and the length
        /// field is 7.
        /// </summary>
        public static byte[] CreateSetInitialInflateCommand(string initialInflate)
        {
            var value = ushort.Parse(initialInflate);
            return CreateCommand(COMMAND_CODE_SET_INITIAL_INFLATE, BytesHelper.UShortToBytes(value));
        }

        /// <summary>
        /// The payload is 30 bytes: the 6-byte day block, the 6-byte night block, then 18 zero
        /// bytes. That gives a frame length field of 35.
        /// </summary>
        public static byte[] CreateSetAutoPara1Command(HolterInterval dayInterval, HolterInterval nightInterval)
        {
            var data = new List<byte>();

            data.AddRange(GetIntervalBytes(dayInterval));
            data.AddRange(GetIntervalBytes(nightInterval));

            data.AddRange(new byte[18]);

            return CreateCommand(COMMAND_CODE_SET_AUTO_PARA_1, data.ToArray());
        }

        /// <summary>
        /// Builds one 6-byte block: start hour, start minute, end hour and end minute as BCD, then
        /// the interval as two bytes in host order.
        /// </summary>
        private static byte[] GetIntervalBytes(HolterInterval holterInterval)
        {
            // ShortToHexBytes yields big-endian bytes and reverses them on a little-endian host,
            // so an interval of 30 gives 1E 00 there. Convert.ToInt16 throws OverflowException for
            // values outside -32768..32767.
            var interval = BytesHelper.ShortToHexBytes(Convert.ToInt16(holterInterval.Interval), BitConverter.IsLittleEndian);

            // Each two-digit string is parsed as hex, which turns the decimal digits into BCD:
            // 08:30 gives 0x08 and 0x30. The TimeSpan "hh" specifier gives only the hours part, so
            // any days in the span are not written.
            return new byte[]{
                Convert.ToByte(holterInterval.TimeStart.ToString("hh"), 16),
                Convert.ToByte(holterInterval.TimeStart.ToString("mm"), 16),
                Convert.ToByte(holterInterval.TimeEnd.ToString("hh"), 16),
                Convert.ToByte(holterInterval.TimeEnd.ToString("mm"), 16),
                interval[0], interval[1]
            };
        }

        /// <summary>
        /// Builds a 14-byte payload: five 2-byte pressure limits in host order, one zero byte, then
        /// the 3 flag bytes from GetDeviceParamBytes. SelectMany joins the pieces in list order.
        /// </summary>
        public static byte[] CreateSetAutoPara2Command(HolterPressureParam pressureParam, HolterDeviceParam deviceParam)
        {
            var data = new List<byte[]>
            {
                    BytesHelper.ShortToHexBytes(Convert.ToInt16(pressureParam.MaxInflated), BitConverter.IsLittleEndian),

                    BytesHelper.ShortToHexBytes(Convert.ToInt16(pressureParam.MaxSystolic), BitConverter.IsLittleEndian),
                    BytesHelper.ShortToHexBytes(Convert.ToInt16(pressureParam.MinSystolic), BitConverter.IsLittleEndian),
                    BytesHelper.ShortToHexBytes(Convert.ToInt16(pressureParam.MaxDiastolic), BitConverter.IsLittleEndian),
                    BytesHelper.ShortToHexBytes(Convert.ToInt16(pressureParam.MinDiastolic), BitConverter.IsLittleEndian),
                    new byte[1],
                    GetDeviceParamBytes(deviceParam)
            };

            return CreateCommand(COMMAND_CODE_SET_AUTO_PARA_2, data.SelectMany(a => a).ToArray());
        }

        /// <summary>
        /// Fills the patient record from the current user and the local time. If
        /// UserHelper.CurrentUser is null, every user field stays null, and ToJson then leaves
        /// those properties out of the JSON.
        /// </summary>
        public static byte[] CreateSetCustomDataCommand()
        {
            Logger.Info("Enter");
            var patientData = new HolterPatientData
            {
                Id = UserHelper.CurrentUser?.Id,
                FirstName = UserHelper.CurrentUser?.FirstName,
                LastName = UserHelper.CurrentUser?.LastName,
                Email = UserHelper.CurrentUser?.Email,
                RecordingTime = DateTime.Now
            };
            var customJson = JsonHelper.ToJson(patientData);
            Logger.Debug("Patient JSON: {0}", customJson);
            var data = Encoding.UTF8.GetBytes(customJson);

            // The payload is the JSON length as two host-order bytes, two zero bytes, the same
            // length again, then the UTF-8 JSON. The length counts UTF-8 bytes, so an accented
            // letter adds two.
            var command = new List<byte[]>();
            command.Add(BitConverter.GetBytes((ushort)data.Length));
            command.Add(new byte[2]);
            command.Add(BitConverter.GetBytes((ushort)data.Length));
            command.Add(data);

            return CreateCommand(COMMAND_CODE_SET_CUSTOM_DATA, command.SelectMany(i => i).ToArray());
        }

        /// <summary>
        /// Reads the two bytes just before the final check byte as a host-order unsigned 16-bit
        /// value. In a 7-byte frame those are bytes 4 and 5, right after the command code.
        /// </summary>
        public static ushort GetShortDataResponse(byte[] response)
        {
            return BytesHelper.BytesToUShort(response.Skip(response.Length - 3).Take(2).ToArray());
        }

        /// <summary>
        /// With null data the frame is 5 bytes. For code 0x90 on a little-endian host it is 23 05
        /// 00 90 48, since 0x23+0x05+0x00+0x90 = 0xB8 and 0x100-0xB8 = 0x48.
        /// </summary>
        public static byte[] CreateCommand(byte commandCode, byte[] data = null)
        {
            Logger.Debug("Enter - Command code: {0}", commandCode);

            var packetLenght = GetPacketLenght(data);

            // The check code is computed before the frame list is built. BuildCheckCode adds the
            // bytes in a different order from the frame, which does not change a sum.
            var checkCode = BuildCheckCode(COMMAND_START_BYTE, commandCode, packetLenght, data);

            var command = new List<byte> { COMMAND_START_BYTE };
            command.AddRange(packetLenght);
            command.Add(commandCode);

            if (data != null)
            {
                command.AddRange(data);
            }

            command.Add(checkCode);

            Logger.Debug("Command (HEX): {0}", BytesHelper.BytesToHexString(command.ToArray()));
            Logger.Debug("Command (bytes): {0}", string.Join(" ", command));

            return command.ToArray();
        }

        /// <summary>
        /// The length counts the whole frame, not just the payload: 5 for the start, length, code
        /// and check bytes plus the payload length. It is written as two host-order bytes.
        /// </summary>
        private static byte[] GetPacketLenght(byte[] data = null)
        {
            ushort len = 0x05;
            if (data != null)
            {
                len += (ushort)data.Length;
            }

            return BitConverter.GetBytes(len);
        }

        private static byte BuildCheckCode(byte start, byte commandCode, byte[] packetLenght, byte[] data = null)
        {
            var bytes = new List<byte> { start, commandCode };
            bytes.AddRange(packetLenght);

            if (data != null)
            {
                bytes.AddRange(data);
            }

            // total is a byte, so each addition wraps modulo 256 and total always stays within
            // 0-255.
            byte total = 0x00;
            foreach (var val in bytes)
            {
                total += val;
            }

            // Returns the two's complement of the byte sum, so the frame bytes plus the check byte
            // add up to a multiple of 256. When the sum is 0, the result 0x100 casts to 0.
            return (byte)(0x100 - (total % 0x100));
        }

        /// <summary>
        /// Adds every byte of a received frame, check byte included, with byte wraparound. A frame
        /// built by CreateCommand, such as 23 05 00 90 48, adds up to 0x100 and passes. An empty
        /// array returns false, and the length field is not compared with the array length.
        /// </summary>
        public static bool IsPacketComplete(byte[] package)
        {
            Logger.Debug("Package (HEX): {0}", BytesHelper.BytesToHexString(package));
            Logger.Debug("Package (bytes): {0}", string.Join(" ", package));

            byte check = 0x00;
            foreach (var val in package)
            {
                check += val;
            }

            var ret = package.Length > 0 && check % 0x100 == 0x00;

            Logger.Info("Is complete: {0}", ret);

            return ret;
        }

        public static bool IsResponseCodeOk(byte responseCode)
        {
            // Only the value 0x44 counts as success; every other response code is rejected.
            var ret = responseCode == 0x44;//68

            Logger.Info("Response is ok: {0}", ret);

            return ret;
        }

        /// <summary>
        /// Returns the local current time as six BCD bytes in the order yy MM dd HH mm ss; 14:05:09
        /// gives 0x14, 0x05, 0x09 for the last three. "HH" is the 24-hour clock.
        /// </summary>
        public static byte[] DateNowToBytes()
        {
            var dateNow = DateTime.Now;

            return new byte[]{
                Convert.ToByte(dateNow.ToString("yy"), 16),
                Convert.ToByte(dateNow.ToString("MM"), 16),
                Convert.ToByte(dateNow.ToString("dd"), 16),
                Convert.ToByte(dateNow.ToString("HH"), 16),
                Convert.ToByte(dateNow.ToString("mm"), 16),
                Convert.ToByte(dateNow.ToString("ss"), 16)
            };
        }

        /// <summary>
        /// Reverses DateNowToBytes: each byte is printed as two hex digits and read back as decimal
        /// text, so 0x14 becomes 14. It needs at least 6 bytes. A byte that is not valid BCD for
        /// its field, such as 0x1A, makes ParseExact throw FormatException.
        /// </summary>
        public static DateTime BytesToDateTime(byte[] value)
        {
            return DateTime.ParseExact(string.Format("{0:X2}/{1:X2}/{2:X2} {3:X2}:{4:X2}:{5:X2}",
                value[0], value[1], value[2],
                value[3], value[4], value[5]),
                "yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The day and night bytes each use bit 0 for alarm, bit 1 for keyboard and bit 2 for
        /// screen disabled, so day alarm plus screen disabled gives 0x05. The third byte is 1 when
        /// StartMeasureInFiveMinutes is set, otherwise 0.
        /// </summary>
        private static byte[] GetDeviceParamBytes(HolterDeviceParam deviceParam)
        {
            var deviceParamBytes = new byte[3];

            byte day = 0x00;
            if (deviceParam.DayAlarmDisabled)
            {
                day += 0x01;
            }
            if (deviceParam.DayKeyboardDisabled)
            {
                day += 0x02;
            }
            if (deviceParam.DayScreenDisabled)
            {
                day += 0x04;
            }
            deviceParamBytes[0] = day;

            byte night = 0x00;
            if (deviceParam.NightAlarmDisabled)
            {
                night += 0x01;
            }
            if (deviceParam.NightKeyboardDisabled)
            {
                night += 0x02;
            }
            if (deviceParam.NightScreenDisabled)
            {
                night += 0x04;
            }
            deviceParamBytes[1] = night;

            deviceParamBytes[2] = Convert.ToByte(deviceParam.StartMeasureInFiveMinutes ? 0x01 : 0x00);

            return deviceParamBytes;
        }

        /// <summary>
        /// Reads records from offset 0 in 22-byte steps, so the input must hold records only, with
        /// no frame header. Each record holds sequence 2, mode 2, BCD date-time 6, error 2,
        /// systolic 2, diastolic 2 and pulse 2 bytes, in host order. The last 4 bytes of each
        /// record are not read. A trailing chunk shorter than 18 bytes throws.
        /// </summary>
        public static List<AbpmHolterMeasurement> GetPressureData(byte[] response)
        {
            Logger.Debug("Data (HEX): {0}", BytesHelper.BytesToHexString(response));

            var list = new List<AbpmHolterMeasurement>();

            //Pointer data 22bytes
            for (int i = 0; i < response.Length; i += 22)
            {
                // Copies one record, so the offsets below count from 0 within it.
                byte[] ptrData = response.Skip(i).Take(22).ToArray();

                int index = 0;
                var seqNumber = BitConverter.ToInt16(ptrData, index);
                index += 2;
                var mode = BitConverter.ToInt16(ptrData, index);
                index += 2;

                //data 6bytes
                var recordingDate = BytesToDateTime(ptrData.Skip(index).Take(6).ToArray());
                index += 6;
                var errorCode = BitConverter.ToInt16(ptrData, index);
                index += 2;
                var sys = BitConverter.ToInt16(ptrData, index);
                index += 2;
                var dia = BitConverter.ToInt16(ptrData, index);
                index += 2;
                var pulse = BitConverter.ToInt16(ptrData, index);

                var abpmData = new AbpmHolterMeasurement
                {
                    SequenceNumber = seqNumber,
                    RecordingDateTime = recordingDate,
                    Mode = mode,
                    ErrorCode = errorCode,
                    Systolic = sys,
                    Diastolic = dia,
                    HeartRate = pulse
                };

                list.Add(abpmData);
            }

            Logger.Info("Measurements count: {0}", list.Count);

            return list;
        }

        /// <summary>
        /// Strips the frame, then reads the day, night and special windows as BCD start hour/minute
        /// and end hour/minute. It skips the 2 bytes after the first two windows. This is the same
        /// 6-byte block shape that GetIntervalBytes writes, with the interval in the last 2 bytes.
        /// The payload needs at least 16 bytes, or indexing throws.
        /// </summary>
        public static HolterTimeRange GetTimeRangeFromResponse(byte[] response)
        {
            var data = GetDataFromResponse(response);
            var timeRange = new HolterTimeRange();

            int index = 0;
            timeRange.DayStartTime = ParseTimeSpanFrom2Bytes(data, ref index);
            timeRange.DayEndTime = ParseTimeSpanFrom2Bytes(data, ref index);

            index += 2;

            timeRange.NightStartTime = ParseTimeSpanFrom2Bytes(data, ref index);
            timeRange.NightEndTime = ParseTimeSpanFrom2Bytes(data, ref index);

            index += 2;

            timeRange.SpecialStartTime = ParseTimeSpanFrom2Bytes(data, ref index);
            timeRange.SpecialEndTime = ParseTimeSpanFrom2Bytes(data, ref index);

            return timeRange;
        }

        /// <summary>
        /// Reads two BCD bytes, hour then minute, and moves the index on by two.
        /// </summary>
        private static TimeSpan ParseTimeSpanFrom2Bytes(byte[] data, ref int startIndex)
        {
            var hh = BytesHelper.ByteToHexString(data[startIndex++]);
            var mm = BytesHelper.ByteToHexString(data[startIndex++]);

            return ParseTimeSpan(hh, mm);
        }

        /// <summary>
        /// Parses the digits as a 24-hour time and keeps only the time of day, so "08" and "30"
        /// give 08:30:00. An hour above 23, a minute above 59 or a hex digit A-F throws
        /// FormatException.
        /// </summary>
        private static TimeSpan ParseTimeSpan(string hh, string mm)
        {
            return DateTime.ParseExact(string.Format("{0}:{1}", hh, mm), "HH:mm", CultureInfo.InvariantCulture).TimeOfDay;
        }

        /// <summary>
        /// The payload starts after the start byte, the two length bytes, the code and
        /// optionBytesToSkip more bytes, and ends before the check byte. A 10-byte frame with no
        /// skip yields bytes 4 through 8. A frame too short gives a negative count, and Take then
        /// returns an empty array.
        /// </summary>
        public static byte[] GetDataFromResponse(byte[] response, int optionBytesToSkip = 0)
        {
            var start = LENGHT_START_BYTE + LENGHT_COMMAND_LEN_BYTE + LENGHT_COMMAND_CODE_BYTE + optionBytesToSkip;
            var lenght = response.Length - start - LENGHT_CHECK_CODE_BYTE;
            return response.Skip(start).Take(lenght).ToArray();
        }
    }

    /// <summary>
    /// Holds one measuring window parsed from text; GetIntervalBytes turns it into a 6-byte block.
    /// </summary>
    public class HolterInterval
    {
        public TimeSpan TimeStart { get; private set; }

        public TimeSpan TimeEnd { get; private set; }

        public int Interval { get; private set; }

        public void SetTimeStart(string timeStart)
        {
            TimeStart = ParseTimeSpan(timeStart);
        }

        public void SetTimeEnd(string timeEnd)
        {
            TimeEnd = ParseTimeSpan(timeEnd);
        }

        /// <summary>
        /// int.Parse throws on non-numeric text. GetIntervalBytes also needs the value to fit in
        /// Int16.
        /// </summary>
        public void SetInterval(string interval)
        {
            Interval = int.Parse(interval);
        }

        private TimeSpan ParseTimeSpan(string value)
        {
            // The invariant culture accepts forms such as "08:30". Unparsable text throws
            // FormatException.
            return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Each flag sets one bit in the bytes that GetDeviceParamBytes builds.
    /// </summary>
    public class HolterDeviceParam
    {
        public bool DayAlarmDisabled { get; set; }

        public bool DayKeyboardDisabled { get; set; }

        public bool DayScreenDisabled { get; set; }

        public bool NightAlarmDisabled { get; set; }

        public bool NightKeyboardDisabled { get; set; }

        public bool NightScreenDisabled { get; set; }

        public bool StartMeasureInFiveMinutes { get; set; }
    }

    //Para fijarnos los rangos de horarios que el HOLTER esta configurado para hacer mediciones
    public class HolterTimeRange
    {
        /// <summary>
        /// Filled by GetTimeRangeFromResponse from BCD hour and minute bytes, so each value is a
        /// time of day under 24 hours.
        /// </summary>
        public TimeSpan DayStartTime { get; set; }
        public TimeSpan DayEndTime { get; set; }
        public TimeSpan NightStartTime { get; set; }
        public TimeSpan NightEndTime { get; set; }
        public TimeSpan SpecialStartTime { get; set; }
        public TimeSpan SpecialEndTime { get; set; }
    }

    /// <summary>
    /// Each value is sent as two bytes through Convert.ToInt16, so it must lie within
    /// -32768..32767.
    /// </summary>
    public class HolterPressureParam
    {
        public int MaxInflated { get; set; }
        public int MaxSystolic { get; set; }
        public int MinSystolic { get; set; }
        public int MaxDiastolic { get; set; }
        public int MinDiastolic { get; set; }
    }

    /// <summary>
    /// CreateSetCustomDataCommand serializes this into its JSON payload, leaving out null
    /// properties.
    /// </summary>
    public class HolterPatientData
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime RecordingTime { get; set; }
    }
}
