// Stand-in of the Borsam ABPM recorder behind its CP210x USB-serial bridge (vendor 4292, product
// 60000), for runs: it answers each command frame (0x23, length u16 LE, code, data, check byte that
// makes the frame sum to 0 mod 256) from what it holds: the id and the readings a run gives it, the
// patient data and auto parameters written to it (or given by the run). Set commands are answered
// with the 'D' (0x44) response code. Frames that do not sum to zero get no answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Android.Devices
{
    public sealed record BorsamReading(DateTime Time, short Systolic, short Diastolic, short Pulse);

    public sealed class BorsamRecorder
    {
        BorsamRecorder(AttachedUsbDevice usb, byte[] deviceId)
        {
            Usb = usb;
            DeviceId = deviceId;
            usb.Responder = Answer;
        }

        /// <summary>Plugs a recorder with the given id (the data of its 0x64 reply) into the phone.</summary>
        public static BorsamRecorder Attach(byte[] deviceId) => new BorsamRecorder(UsbHost.Attach(4292, 60000), deviceId);

        public AttachedUsbDevice Usb { get; }

        public byte[] DeviceId { get; }

        /// <summary>The patient JSON of the custom data (0x65 writes it, 0xD0 clears it, 0x66 reads it).</summary>
        public string PatientJson { get; set; }

        /// <summary>Auto parameters 1 as 0x61 writes them: day hh mm hh mm (BCD) interval u16, night the same, 18 more bytes; 0x68 reads the first 16.</summary>
        public byte[] AutoPara1 { get; set; } = new byte[30];

        public List<BorsamReading> Readings { get; } = new List<BorsamReading>();

        /// <summary>The data of the last frame of each command code received.</summary>
        public Dictionary<byte, byte[]> Received { get; } = new Dictionary<byte, byte[]>();

        byte[] Answer(byte[] frame)
        {
            if (frame.Length < 5 || frame[0] != 0x23 || frame.Sum(b => b) % 256 != 0)
                return null;
            var code = frame[3];
            var data = frame.Skip(4).Take(frame.Length - 5).ToArray();
            Received[code] = data;
            switch (code)
            {
                case 0x64:
                    return Frame(code, DeviceId);
                case 0x66:
                    return Frame(code, data.Concat(PatientJson == null ? new byte[0] : Encoding.UTF8.GetBytes(PatientJson)).ToArray());
                case 0x68:
                    return Frame(code, AutoPara1.Take(16).ToArray());
                case 0x90:
                    return Frame(code, BitConverter.GetBytes((ushort)Readings.Count));
                case 0x91:
                    int index = BitConverter.ToUInt16(data, 0), count = BitConverter.ToUInt16(data, 2);
                    return Frame(code, data.Concat(Readings.Skip(index).Take(count).SelectMany((r, i) => Record(index + i + 1, r))).ToArray());
                case 0x61:
                    AutoPara1 = data;
                    break;
                case 0x65:
                    PatientJson = Encoding.UTF8.GetString(data, 6, data.Length - 6);
                    break;
                case 0xD0:
                    PatientJson = null;
                    break;
            }
            return Frame(code, new byte[] { 0x44 });
        }

        // Sequence i16, mode i16, BCD yy MM dd HH mm ss, error i16, systolic, diastolic, pulse, 4 spare bytes.
        static IEnumerable<byte> Record(int sequence, BorsamReading r) =>
            BitConverter.GetBytes((short)sequence).Concat(new byte[2])
                .Concat(r.Time.ToString("yy MM dd HH mm ss", System.Globalization.CultureInfo.InvariantCulture).Split(' ').Select(part => Convert.ToByte(part, 16)))
                .Concat(new byte[2]).Concat(BitConverter.GetBytes(r.Systolic)).Concat(BitConverter.GetBytes(r.Diastolic))
                .Concat(BitConverter.GetBytes(r.Pulse)).Concat(new byte[4]);

        static byte[] Frame(byte code, byte[] data)
        {
            var frame = new List<byte> { 0x23 };
            frame.AddRange(BitConverter.GetBytes((ushort)(5 + data.Length)));
            frame.Add(code);
            frame.AddRange(data);
            frame.Add((byte)(256 - frame.Sum(b => b) % 256));
            return frame.ToArray();
        }
    }
}
