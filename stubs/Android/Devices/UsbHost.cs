// Part of the Android host stand-in, for runs: USB devices plugged into the phone. A device has
// one interface with a bulk IN and a bulk OUT endpoint; it returns only the bytes the run queues
// (or its responder answers) and keeps every byte the app writes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;

namespace Android.Devices
{
    public static class UsbHost
    {
        static readonly List<AttachedUsbDevice> attached = new List<AttachedUsbDevice>();
        static int next;

        internal static IReadOnlyList<AttachedUsbDevice> Attached { get { lock (attached) return attached.ToArray(); } }

        /// <summary>Plugs in a device: it is listed by UsbManager.DeviceList and ActionUsbDeviceAttached is broadcast.</summary>
        public static AttachedUsbDevice Attach(int vendorId, int productId, int maxPacketSize = 64)
        {
            AttachedUsbDevice device;
            lock (attached)
            {
                device = new AttachedUsbDevice(string.Format("/dev/bus/usb/001/{0:000}", ++next), vendorId, productId, maxPacketSize);
                attached.Add(device);
            }
            Broadcast(UsbManager.ActionUsbDeviceAttached, device.Device);
            return device;
        }

        static void Broadcast(string action, UsbDevice device)
        {
            if (Application.Context == null) return;
            var intent = new Intent(action);
            intent.PutExtra(UsbManager.ExtraDevice, device);
            Application.Context.SendBroadcast(intent);
        }

        /// <summary>Unplugs every device without broadcasting (between runs).</summary>
        public static void Reset()
        {
            List<AttachedUsbDevice> all;
            lock (attached) { all = attached.ToList(); attached.Clear(); }
            foreach (var device in all) device.Unplug();
        }
    }

    public sealed class AttachedUsbDevice
    {
        readonly LinkedList<byte[]> incoming = new LinkedList<byte[]>();
        readonly List<byte> written = new List<byte>();

        internal AttachedUsbDevice(string deviceName, int vendorId, int productId, int maxPacketSize)
        {
            Device = new UsbDevice(this, deviceName, vendorId, productId, maxPacketSize);
        }

        /// <summary>The phone's view of the device.</summary>
        public UsbDevice Device { get; }

        /// <summary>The user's answer to the app's permission request; true unless the run says no.</summary>
        public bool GrantPermission { get; set; } = true;

        /// <summary>Called with the bytes of each transfer the app writes; what it returns (if not null) is queued.</summary>
        public Func<byte[], byte[]> Responder { get; set; }

        public bool IsAttached { get; private set; } = true;

        /// <summary>All bytes the app has written, in order.</summary>
        public byte[] Written { get { lock (written) return written.ToArray(); } }

        /// <summary>Queues bytes the device sends: one IN transfer takes them (at most the length it asks for; the rest waits for the next).</summary>
        public void Queue(byte[] bytes)
        {
            lock (incoming)
            {
                incoming.AddLast((byte[])bytes.Clone());
                Monitor.PulseAll(incoming);
            }
        }

        internal void Unplug()
        {
            lock (incoming)
            {
                IsAttached = false;
                Monitor.PulseAll(incoming);
            }
        }

        internal int Read(byte[] buffer, int offset, int length, int timeout)
        {
            var deadline = timeout > 0 ? Environment.TickCount64 + timeout : long.MaxValue;
            lock (incoming)
            {
                while (IsAttached && incoming.Count == 0)
                {
                    var left = deadline - Environment.TickCount64;
                    if (left <= 0) return -1;
                    Monitor.Wait(incoming, (int)Math.Min(left, int.MaxValue));
                }
                if (!IsAttached) return -1;
                var head = incoming.First.Value;
                int count = Math.Min(head.Length, length);
                Array.Copy(head, 0, buffer, offset, count);
                incoming.RemoveFirst();
                if (count < head.Length) incoming.AddFirst(head.Skip(count).ToArray());
                return count;
            }
        }

        internal int Write(byte[] buffer, int offset, int length)
        {
            if (!IsAttached) return -1;
            var bytes = new byte[length];
            Array.Copy(buffer, offset, bytes, 0, length);
            lock (written) written.AddRange(bytes);
            var answer = Responder?.Invoke(bytes);
            if (answer != null) Queue(answer);
            return length;
        }
    }
}
