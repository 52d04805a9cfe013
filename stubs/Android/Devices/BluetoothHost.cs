// Part of the Android host stand-in, for runs: Bluetooth devices near the phone. An LE peripheral
// is found by scans, accepts GATT connections and pushes the values a run gives it to the
// subscribed app; a classic device is found by discovery and streams over RFCOMM the bytes a run
// feeds, keeping what the app writes. Nothing is sent that a run did not give. The system's
// enable-Bluetooth screen turns Bluetooth on when a run says the user allows it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Java.Util;

namespace Android.Devices
{
    public static class BluetoothHost
    {
        static readonly List<LePeripheral> peripherals = new List<LePeripheral>();
        static readonly List<ClassicDevice> classics = new List<ClassicDevice>();
        static readonly Dictionary<object, Action<BluetoothDevice, int>> scans = new Dictionary<object, Action<BluetoothDevice, int>>();

        /// <summary>Whether the phone's Bluetooth is on (true unless a run or the app turns it off).</summary>
        public static bool Enabled { get; set; } = true;

        /// <summary>Whether the user allows the app's next request to turn Bluetooth on; false: the user refuses.</summary>
        public static bool AllowsEnable { get; set; }

        /// <summary>How long a classic discovery lasts before ActionDiscoveryFinished, in ms.</summary>
        internal static int DiscoveryMillis => 500;

        /// <summary>Brings an LE peripheral in range; running scans report it.</summary>
        public static LePeripheral AddLePeripheral(string name, string address, params LeService[] services)
        {
            var peripheral = new LePeripheral(name, address, services);
            List<Action<BluetoothDevice, int>> running;
            lock (peripherals)
            {
                peripherals.Add(peripheral);
                running = scans.Values.ToList();
            }
            foreach (var report in running)
                BinderThread.Post(() => report(peripheral.Device, peripheral.Rssi));
            return peripheral;
        }

        /// <summary>Brings a classic (RFCOMM) device in range; the next discovery finds it.</summary>
        public static ClassicDevice AddClassicDevice(string name, string address)
        {
            var device = new ClassicDevice(name, address);
            lock (classics) classics.Add(device);
            return device;
        }

        /// <summary>Removes every device, stops scans, turns Bluetooth on (between runs).</summary>
        public static void Reset()
        {
            List<LePeripheral> le;
            List<ClassicDevice> classic;
            lock (peripherals) { le = peripherals.ToList(); scans.Clear(); }
            lock (classics) classic = classics.ToList();
            foreach (var p in le) p.Remove();
            foreach (var c in classic) c.Remove();
            Enabled = true;
            AllowsEnable = false;
        }

        /// <summary>The system's enable-Bluetooth screen for its request, null for any other intent.</summary>
        internal static Type Answers(Intent intent) => intent.Action == BluetoothAdapter.ActionRequestEnable ? typeof(EnableActivity) : null;

        sealed class EnableActivity : Activity
        {
            protected override void OnCreate(Android.OS.Bundle savedInstanceState)
            {
                if (AllowsEnable)
                {
                    Enabled = true;
                    SetResult(Result.Ok);
                }
                Finish();
            }
        }

        internal static void Removed(LePeripheral peripheral) { lock (peripherals) peripherals.Remove(peripheral); }
        internal static void Removed(ClassicDevice device) { lock (classics) classics.Remove(device); }

        internal static IReadOnlyList<BluetoothDevice> ClassicInRange { get { lock (classics) return classics.Select(c => c.Device).ToList(); } }

        /// <summary>Registers a scan (false when that callback already scans) and reports the peripherals in range.</summary>
        internal static bool StartScan(object callback, Action<BluetoothDevice, int> report)
        {
            List<LePeripheral> found;
            lock (peripherals)
            {
                if (scans.ContainsKey(callback)) return false;
                scans[callback] = report;
                found = peripherals.ToList();
            }
            foreach (var p in found)
                BinderThread.Post(() => { lock (peripherals) if (!scans.ContainsKey(callback)) return; report(p.Device, p.Rssi); });
            return true;
        }

        internal static void StopScan(object callback) { lock (peripherals) scans.Remove(callback); }
        internal static void StopAllScans() { lock (peripherals) scans.Clear(); }

        internal static void Broadcast(string action, BluetoothDevice device)
        {
            if (Application.Context == null) return;
            var intent = new Intent(action);
            intent.PutExtra(BluetoothDevice.ExtraDevice, device);
            Application.Context.SendBroadcast(intent);
        }
    }

    /// <summary>A GATT service of a peripheral a run adds.</summary>
    public sealed class LeService
    {
        public LeService(string uuid, params LeCharacteristic[] characteristics) { Uuid = uuid; Characteristics = characteristics; }
        internal string Uuid { get; }
        internal LeCharacteristic[] Characteristics { get; }
    }

    /// <summary>A characteristic; it carries the client configuration descriptor (CCCD, 0x2902) unless cccd is false.</summary>
    public sealed class LeCharacteristic
    {
        public LeCharacteristic(string uuid, GattProperty properties, bool cccd = true) { Uuid = uuid; Properties = properties; Cccd = cccd; }
        internal string Uuid { get; }
        internal GattProperty Properties { get; }
        internal bool Cccd { get; }
    }

    public sealed class LePeripheral
    {
        readonly LeService[] services;
        readonly List<BluetoothGatt> connections = new List<BluetoothGatt>();

        internal LePeripheral(string name, string address, LeService[] services)
        {
            this.services = services;
            Device = new BluetoothDevice(name, address, this, null);
        }

        /// <summary>The phone's view of the peripheral.</summary>
        public BluetoothDevice Device { get; }

        /// <summary>The signal strength scans report.</summary>
        public int Rssi { get; set; } = -60;

        internal bool InRange { get; private set; } = true;

        /// <summary>Whether an app holds a GATT connection to the peripheral (one not disconnected or closed).</summary>
        public bool IsConnected { get { lock (connections) return connections.Count > 0; } }

        /// <summary>Whether a connected app has enabled notifications or indications in the characteristic's CCCD.</summary>
        public bool IsSubscribed(string characteristicUuid)
        {
            var uuid = UUID.FromString(characteristicUuid);
            lock (connections) return connections.Any(g => g.IsSubscribed(uuid));
        }

        /// <summary>
        /// The peripheral notifies a new value: each connected app that subscribed gets OnCharacteristicChanged
        /// on the binder thread. Returns once the callbacks have run; false when no app was subscribed.
        /// </summary>
        public bool Push(string characteristicUuid, byte[] value)
        {
            var uuid = UUID.FromString(characteristicUuid);
            bool delivered = false;
            BinderThread.Run(() =>
            {
                foreach (var gatt in Connections())
                    delivered |= gatt.Deliver(uuid, value);
            });
            return delivered;
        }

        /// <summary>The peripheral goes out of range: scans no longer find it and open connections drop.</summary>
        public void Remove()
        {
            InRange = false;
            BluetoothHost.Removed(this);
            BinderThread.Run(() => { foreach (var gatt in Connections()) gatt.Lost(); });
            lock (connections) connections.Clear();
        }

        List<BluetoothGatt> Connections() { lock (connections) return connections.ToList(); }

        internal void Connected(BluetoothGatt gatt) { lock (connections) connections.Add(gatt); }
        internal void Disconnected(BluetoothGatt gatt) { lock (connections) connections.Remove(gatt); }

        /// <summary>The services a discovery finds: new objects for each connection, as on a phone.</summary>
        internal List<BluetoothGattService> CreateServices() => services.Select(s => new BluetoothGattService(UUID.FromString(s.Uuid),
            s.Characteristics.Select(c => new BluetoothGattCharacteristic(UUID.FromString(c.Uuid), c.Properties,
                c.Cccd ? new List<BluetoothGattDescriptor> { new BluetoothGattDescriptor(BluetoothGattDescriptor.Cccd) } : new List<BluetoothGattDescriptor>())).ToList())).ToList();
    }

    public sealed class ClassicDevice
    {
        readonly Queue<byte> toApp = new Queue<byte>();
        readonly List<byte> written = new List<byte>();
        Link link;

        internal ClassicDevice(string name, string address) { Device = new BluetoothDevice(name, address, null, this); }

        /// <summary>The phone's view of the device.</summary>
        public BluetoothDevice Device { get; }

        internal bool InRange { get; private set; } = true;

        /// <summary>Whether the app's RFCOMM socket is open.</summary>
        public bool IsConnected => link != null && link.IsOpen;

        /// <summary>All bytes the app has written, in order.</summary>
        public byte[] Written { get { lock (written) return written.ToArray(); } }

        /// <summary>Called with the bytes of each write of the app; what it returns (if not null) is fed to the app.</summary>
        public Func<byte[], byte[]> Responder { get; set; }

        /// <summary>Bytes the device sends; the app's reads take them in order.</summary>
        public void Feed(byte[] bytes)
        {
            lock (toApp)
            {
                foreach (var b in bytes) toApp.Enqueue(b);
                Monitor.PulseAll(toApp);
            }
        }

        /// <summary>The device closes the link: the app reads the end of the stream, and writes fail.</summary>
        public void Disconnect()
        {
            var current = link;
            if (current == null || !current.IsOpen) return;
            lock (toApp) { current.RemoteClosed = true; Monitor.PulseAll(toApp); }
            BluetoothHost.Broadcast(BluetoothDevice.ActionAclDisconnected, Device);
        }

        /// <summary>The device goes out of range: discovery no longer finds it and its link drops.</summary>
        public void Remove()
        {
            InRange = false;
            BluetoothHost.Removed(this);
            Disconnect();
        }

        /// <summary>A new connection: nothing the app left unread on the last one stays queued.</summary>
        internal Link Open()
        {
            lock (toApp) { toApp.Clear(); return link = new Link(this); }
        }

        internal sealed class Link
        {
            readonly ClassicDevice device;
            bool closed;
            internal bool RemoteClosed;

            public Link(ClassicDevice device)
            {
                this.device = device;
                Input = new InputStream(this);
                Output = new OutputStream(this);
            }

            public Stream Input { get; }
            public Stream Output { get; }
            public bool IsOpen { get { lock (device.toApp) return !closed && !RemoteClosed; } }

            public void Close() { lock (device.toApp) { closed = true; Monitor.PulseAll(device.toApp); } }

            int Read(byte[] buffer, int offset, int count)
            {
                var queue = device.toApp;
                lock (queue)
                {
                    while (queue.Count == 0 && !closed && !RemoteClosed)
                        Monitor.Wait(queue);
                    if (closed) throw new Java.IO.IOException("bt socket closed, read return: -1");
                    int n = 0;
                    while (n < count && queue.Count > 0)
                        buffer[offset + n++] = queue.Dequeue();
                    return n; // 0: the device closed the link
                }
            }

            void Write(byte[] buffer, int offset, int count)
            {
                if (!IsOpen) throw new Java.IO.IOException("Broken pipe");
                var bytes = new byte[count];
                Array.Copy(buffer, offset, bytes, 0, count);
                lock (device.written) device.written.AddRange(bytes);
                var answer = device.Responder?.Invoke(bytes);
                if (answer != null) device.Feed(answer);
            }

            sealed class InputStream : Stream
            {
                readonly Link link;
                public InputStream(Link link) { this.link = link; }
                public override bool CanRead => true;
                public override bool CanSeek => false;
                public override bool CanWrite => false;
                public override long Length => throw new NotSupportedException();
                public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
                public override int Read(byte[] buffer, int offset, int count) => link.Read(buffer, offset, count);
                public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
                public override void Flush() { }
                public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
                public override void SetLength(long value) => throw new NotSupportedException();
                protected override void Dispose(bool disposing) { if (disposing) link.Close(); base.Dispose(disposing); }
            }

            sealed class OutputStream : Stream
            {
                readonly Link link;
                public OutputStream(Link link) { this.link = link; }
                public override bool CanRead => false;
                public override bool CanSeek => false;
                public override bool CanWrite => true;
                public override long Length => throw new NotSupportedException();
                public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
                public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
                public override void Write(byte[] buffer, int offset, int count) => link.Write(buffer, offset, count);
                public override void Flush() { }
                public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
                public override void SetLength(long value) => throw new NotSupportedException();
                protected override void Dispose(bool disposing) { if (disposing) link.Close(); base.Dispose(disposing); }
            }
        }
    }
}
