// Stand-in of the Hoho.Android.UsbSerial binding (usb-serial-for-android) for the Android host
// stand-in: the default prober finds the attached USB devices that are CP210x serial bridges, and a
// port reads and writes through the device's bulk endpoints (Android.Devices.UsbHost).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Hardware.Usb;

namespace Hoho.Android.UsbSerial.Driver
{
    public enum StopBits { One = 1 }

    public enum Parity { None = 0 }

    public interface IUsbSerialDriver
    {
        UsbDevice Device { get; }
        IList<IUsbSerialPort> Ports { get; }
    }

    public interface IUsbSerialPort
    {
        void Open(UsbDeviceConnection connection);
        void Close();
        int Read(byte[] dest, int timeoutMillis);
        int Write(byte[] src, int timeoutMillis);
        void SetParameters(int baudRate, int dataBits, StopBits stopBits, Parity parity);
    }

    public class UsbSerialProber : Java.Lang.Object
    {
        // Vendor id -> product ids of the serial bridges the default probe table knows (Silicon Labs CP210x).
        static readonly Dictionary<int, int[]> probeTable = new Dictionary<int, int[]> { [0x10C4] = new[] { 0xEA60, 0xEA70, 0xEA71, 0xEA80 } };

        UsbSerialProber() { }

        public static UsbSerialProber DefaultProber { get; } = new UsbSerialProber();

        public Task<IList<IUsbSerialDriver>> FindAllDriversAsync(UsbManager manager) => Task.Run(() =>
            (IList<IUsbSerialDriver>)manager.DeviceList.Values
                .Where(d => probeTable.TryGetValue(d.VendorId, out var products) && products.Contains(d.ProductId))
                .Select(d => (IUsbSerialDriver)new Cp21xxSerialDriver(d)).ToList());
    }

    internal sealed class Cp21xxSerialDriver : IUsbSerialDriver
    {
        /// <summary>
        /// There is always one port, on interface 0, whatever the chip; the library's CP21xx driver
        /// makes one port for each interface of the device.
        /// </summary>
        public Cp21xxSerialDriver(UsbDevice device) { Device = device; Ports = new List<IUsbSerialPort> { new Port(device) }; }

        public UsbDevice Device { get; }
        public IList<IUsbSerialPort> Ports { get; }

        sealed class Port : IUsbSerialPort
        {
            readonly UsbDevice device;
            UsbDeviceConnection connection;
            UsbEndpoint readEndpoint, writeEndpoint;

            public Port(UsbDevice device) { this.device = device; }

            public void Open(UsbDeviceConnection connection)
            {
                if (this.connection != null) throw new Java.IO.IOException("Already opened.");
                var intf = device.GetInterface(0);
                if (!connection.ClaimInterface(intf, true)) throw new Java.IO.IOException("Could not claim interface 0");
                // Endpoints are taken by index, where the library picks the bulk endpoints of the
                // interface by their direction.
                readEndpoint = intf.GetEndpoint(0);
                writeEndpoint = intf.GetEndpoint(1);
                this.connection = connection;
            }

            public void Close()
            {
                if (connection == null) throw new Java.IO.IOException("Already closed");
                connection.Close();
                connection = null;
            }

            /// <summary>The bytes read, 0 on time-out.</summary>
            public int Read(byte[] dest, int timeoutMillis)
            {
                var count = Connection.BulkTransfer(readEndpoint, dest, dest.Length, timeoutMillis);
                return Math.Max(count, 0);
            }

            public int Write(byte[] src, int timeoutMillis)
            {
                int offset = 0;
                while (offset < src.Length)
                {
                    var count = Connection.BulkTransfer(writeEndpoint, src, offset, src.Length - offset, timeoutMillis);
                    if (count <= 0) throw new Java.IO.IOException($"Error writing {src.Length - offset} bytes at offset {offset} length={src.Length}");
                    offset += count;
                }
                return offset;
            }

            public void SetParameters(int baudRate, int dataBits, StopBits stopBits, Parity parity)
            {
                if (baudRate <= 0) throw new Java.Lang.IllegalArgumentException("Invalid baud rate: " + baudRate);
                // Only a non-positive baud rate is rejected and an open port is required; all
                // other settings are ignored and nothing is sent to the device, while the library
                // sets up the bridge by control transfers.
                _ = Connection;
            }

            UsbDeviceConnection Connection => connection ?? throw new Java.IO.IOException("Connection closed");
        }
    }
}
