// Stand-in of the LanvaRen ABPM recorder on USB (vendor 8263, product 769), for runs: it answers the
// commands of the coder stand-in (SyreliaJava.cs), in that coder's text layout, from what it holds:
// the system info of its last initialisation and the readings a run gives it. Each reply ends with
// a zero-length packet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Lanvaren.Abpm;

namespace Android.Devices
{
    public sealed record LanvaRenReading(int Sbp, int Dbp, int Hr, DateTime Time);

    public sealed class LanvaRenRecorder
    {
        readonly List<byte> command = new List<byte>();

        LanvaRenRecorder(AttachedUsbDevice usb)
        {
            Usb = usb;
            usb.Responder = Receive;
        }

        /// <summary>Plugs a recorder into the phone.</summary>
        public static LanvaRenRecorder Attach() => new LanvaRenRecorder(UsbHost.Attach(8263, 769));

        public AttachedUsbDevice Usb { get; }

        /// <summary>The system info it holds, by Java field name (SampleConfig as "0,15,0,60"); RecordNum is the readings' count.</summary>
        public Dictionary<string, string> SystemInfo { get; } = new Dictionary<string, string>();

        /// <summary>The readings taken since its initialisation, oldest first.</summary>
        public List<LanvaRenReading> Readings { get; } = new List<LanvaRenReading>();

        // A command comes in 64-byte blocks and ends with its zero padding.
        byte[] Receive(byte[] block)
        {
            command.AddRange(block);
            if (!block.Contains((byte)0))
                return null;
            var (name, fields) = LanvaRenText.Decode(command.ToArray(), command.Count);
            command.Clear();
            var answer = Answer(name, fields);
            if (answer != null)
            {
                Usb.Queue(LanvaRenText.Encode(name, answer));
                Usb.Queue(new byte[0]);
            }
            return null;
        }

        IEnumerable<(string, string)> Answer(string name, Dictionary<string, string> fields)
        {
            switch (name)
            {
                case "GetSystemInfo":
                    return SystemInfo.Where(f => f.Key != "RecordNum").Select(f => (f.Key, f.Value))
                        .Append(("RecordNum", Readings.Count.ToString(CultureInfo.InvariantCulture)));
                case "SyncTime":
                    return new[] { ("Result", "0") };
                case "InitializeDevice":
                    // A new recording starts: the readings of the last one are gone.
                    SystemInfo.Clear();
                    foreach (var field in fields)
                        SystemInfo[field.Key] = field.Value;
                    SystemInfo["InitTime"] = DateTime.Now.ToString(LanvaRenText.TimeFormat, CultureInfo.InvariantCulture);
                    Readings.Clear();
                    return new[] { ("Result", "0") };
                case "GetResultInfo":
                    var index = int.Parse(fields["Index"], CultureInfo.InvariantCulture);
                    if (index < 1 || index > Readings.Count)
                        return new[] { ("Result", "-1") };
                    var reading = Readings[index - 1];
                    return new[]
                    {
                        ("SBP", reading.Sbp.ToString(CultureInfo.InvariantCulture)),
                        ("DBP", reading.Dbp.ToString(CultureInfo.InvariantCulture)),
                        ("HR", reading.Hr.ToString(CultureInfo.InvariantCulture)),
                        ("DateTime", reading.Time.ToString(LanvaRenText.TimeFormat, CultureInfo.InvariantCulture)),
                    };
                default:
                    return null;
            }
        }
    }
}
