// Stand-in of Android.Bluetooth for the Android host stand-in: the adapter finds the devices a run
// adds (Android.Devices.BluetoothHost); GATT connects, discovers and notifies on the binder thread
// as a phone does; an RFCOMM socket streams the bytes the run feeds and keeps what the app writes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Devices;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattStatus { Success = 0, Failure = 257 }

    public enum ProfileState { Disconnected = 0, Connected = 2 }

    [Flags]
    public enum GattProperty { Notify = 16, Indicate = 32 }

    public enum GattFormat { Float = 52 }

    [Flags]
    public enum GattPermission { }

    public class BluetoothManager : Java.Lang.Object
    {
        BluetoothManager() { }
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        int discovery; // counts discoveries, so a cancelled one does not finish later

        BluetoothAdapter() { }

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public static string ActionRequestEnable => "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public static string ActionDiscoveryFinished => "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        public bool IsEnabled => BluetoothHost.Enabled;

        public bool Disable()
        {
            // Bluetooth goes off at once here. On Android, Disable only starts the change, and the
            // adapter's state follows later.
            BluetoothHost.Enabled = false;
            BluetoothHost.StopAllScans();
            IsDiscovering = false;
            return true;
        }

        /// <summary>Null while Bluetooth is off.</summary>
        public Android.Bluetooth.LE.BluetoothLeScanner BluetoothLeScanner => IsEnabled ? Android.Bluetooth.LE.BluetoothLeScanner.Instance : null;

        /// <summary>
        /// The scan record is always passed as null here. Android passes the advertisement bytes
        /// the peripheral sent.
        /// </summary>
        public bool StartLeScan(ILeScanCallback callback) =>
            IsEnabled && BluetoothHost.StartScan(callback, (device, rssi) => callback.OnLeScan(device, rssi, null));

        public void StopLeScan(ILeScanCallback callback) => BluetoothHost.StopScan(callback);

        public bool IsDiscovering { get; private set; }

        /// <summary>
        /// Classic inquiry: ActionFound (with ExtraDevice) is broadcast for each classic device in range,
        /// then, after DiscoveryMillis, ActionDiscoveryFinished.
        /// </summary>
        public bool StartDiscovery()
        {
            if (!IsEnabled) return false;
            int id;
            // Only ActionFound and ActionDiscoveryFinished are broadcast here. Android also
            // broadcasts an ActionDiscoveryStarted intent when discovery begins.
            lock (this) { id = ++discovery; IsDiscovering = true; }
            foreach (var device in BluetoothHost.ClassicInRange)
            {
                var found = new Intent(BluetoothDevice.ActionFound);
                found.PutExtra(BluetoothDevice.ExtraDevice, device);
                Application.Context.SendBroadcast(found);
            }
            Host.PostDelayed(() => FinishDiscovery(id), BluetoothHost.DiscoveryMillis);
            return true;
        }

        public bool CancelDiscovery()
        {
            if (!IsEnabled) return false;
            FinishDiscovery(discovery);
            return true;
        }

        void FinishDiscovery(int id)
        {
            lock (this)
            {
                if (id != discovery || !IsDiscovering) return;
                IsDiscovering = false;
                discovery++;
            }
            Application.Context.SendBroadcast(new Intent(ActionDiscoveryFinished));
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string address, LePeripheral le, ClassicDevice classic)
        {
            Name = name;
            Address = address;
            Le = le;
            Classic = classic;
        }

        internal LePeripheral Le { get; }
        internal ClassicDevice Classic { get; }

        public static string ActionFound => "android.bluetooth.device.action.FOUND";
        public static string ActionAclConnected => "android.bluetooth.device.action.ACL_CONNECTED";
        public static string ActionAclDisconnected => "android.bluetooth.device.action.ACL_DISCONNECTED";
        public static string ExtraDevice => "android.bluetooth.device.extra.DEVICE";

        public string Name { get; }
        public string Address { get; }

        /// <summary>Connects on the binder thread: OnConnectionStateChange(Success, Connected) when the peripheral is in range, else (Failure, Disconnected).</summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            // Context and autoConnect are ignored here, so a peripheral out of range fails at
            // once. On Android, autoConnect set to true keeps waiting until the device comes in
            // range.
            var gatt = new BluetoothGatt(this, callback);
            BinderThread.Post(gatt.Connect);
            return gatt;
        }

        /// <summary>
        /// The UUID is ignored here, and the socket always links to the device's ClassicDevice.
        /// Android uses the UUID to look up the service's RFCOMM channel.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);

        public override string ToString() => Address;
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        protected BluetoothGattCallback() { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) { }
        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status) { }
        public virtual void OnReliableWriteCompleted(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
    }

    /// <summary>A client connection to an LE peripheral. Callbacks come on the binder thread and stop once it is closed.</summary>
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        readonly BluetoothGattCallback callback;
        List<BluetoothGattService> services = new List<BluetoothGattService>();
        volatile bool connected, closed;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback) { this.device = device; this.callback = callback; }

        internal bool IsConnected => connected && !closed;

        public IList<BluetoothGattService> Services => services.ToList();

        internal void Connect()
        {
            if (closed) return;
            if (device.Le != null && device.Le.InRange)
            {
                connected = true;
                device.Le.Connected(this);
                callback?.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            }
            else
                callback?.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected);
        }

        /// <summary>The peripheral went away (status 8, connection time-out).</summary>
        internal void Lost()
        {
            if (!connected) return;
            connected = false;
            if (!closed) callback?.OnConnectionStateChange(this, (GattStatus)8, ProfileState.Disconnected);
        }

        public bool DiscoverServices()
        {
            if (!IsConnected) return false;
            BinderThread.Post(() =>
            {
                if (!IsConnected) return;
                services = device.Le.CreateServices();
                callback?.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        public BluetoothGattService GetService(UUID uuid) => services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (closed || characteristic == null) return false;
            characteristic.NotificationsOn = enable;
            return true;
        }

        /// <summary>Writes the descriptor's value to the peripheral; OnDescriptorWrite follows on the binder thread.</summary>
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            // Writes are not serialized here, so each call is queued on the binder thread. Android
            // refuses a new GATT operation while an earlier one is still pending.
            if (!IsConnected || descriptor == null) return false;
            var value = descriptor.GetValue()?.ToArray();
            BinderThread.Post(() =>
            {
                if (!IsConnected) return;
                descriptor.Written = value;
                callback?.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
            return true;
        }

        /// <summary>A value the peripheral sends: delivered when the app enabled notifications and the peripheral's CCCD.</summary>
        internal bool Deliver(UUID characteristicUuid, byte[] value)
        {
            if (!IsConnected) return false;
            var characteristic = services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.Equals(characteristicUuid));
            if (characteristic == null || !characteristic.NotificationsOn || !characteristic.Subscribed) return false;
            characteristic.Value = (byte[])value.Clone();
            callback?.OnCharacteristicChanged(this, characteristic);
            return true;
        }

        internal bool IsSubscribed(UUID characteristicUuid) =>
            IsConnected && services.SelectMany(s => s.Characteristics).Any(c => c.Uuid.Equals(characteristicUuid) && c.Subscribed);

        public void Disconnect()
        {
            if (!connected || closed) return;
            connected = false;
            device.Le?.Disconnected(this);
            BinderThread.Post(() => { if (!closed) callback?.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected); });
        }

        public void Close()
        {
            closed = true;
            connected = false;
            device.Le?.Disconnected(this);
        }
    }

    public sealed class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(UUID uuid, List<BluetoothGattCharacteristic> characteristics) { Uuid = uuid; this.characteristics = characteristics; }
        readonly List<BluetoothGattCharacteristic> characteristics;

        public UUID Uuid { get; }
        public IList<BluetoothGattCharacteristic> Characteristics => characteristics.ToList();
        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public sealed class BluetoothGattCharacteristic : Java.Lang.Object
    {
        readonly List<BluetoothGattDescriptor> descriptors;

        internal BluetoothGattCharacteristic(UUID uuid, GattProperty properties, List<BluetoothGattDescriptor> descriptors)
        {
            Uuid = uuid;
            Properties = properties;
            this.descriptors = descriptors;
        }

        /// <summary>A characteristic the app makes itself: no descriptors, no value until SetValue.</summary>
        public BluetoothGattCharacteristic(UUID uuid, GattProperty properties, GattPermission permissions)
            : this(uuid, properties, new List<BluetoothGattDescriptor>()) { Permissions = permissions; }

        internal byte[] Value { get; set; }
        internal bool NotificationsOn { get; set; }

        /// <summary>Whether the app wrote an enable value into this characteristic's CCCD.</summary>
        internal bool Subscribed => descriptors.Any(d => d.Uuid.Equals(BluetoothGattDescriptor.Cccd) && d.Written != null && d.Written.Length > 0 && d.Written[0] != 0);

        public UUID Uuid { get; }
        public GattProperty Properties { get; }
        public GattPermission Permissions { get; }
        public IList<BluetoothGattDescriptor> Descriptors => descriptors.ToList();
        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
        public byte[] GetValue() => Value;
        public bool SetValue(byte[] value) { Value = value; return true; }

        /// <summary>An IEEE-11073 32-bit FLOAT at offset (24-bit mantissa, 8-bit exponent), or null past the value's end.</summary>
        public Java.Lang.Float GetFloatValue(GattFormat formatType, int offset)
        {
            // Only GattFormat.Float is decoded here. Android's getFloatValue also reads the 16-bit
            // SFLOAT format, which this stub answers with null.
            if (formatType != GattFormat.Float || Value == null || offset + 4 > Value.Length) return null;
            int mantissa = Value[offset] | (Value[offset + 1] << 8) | (Value[offset + 2] << 16);
            if ((mantissa & 0x800000) != 0) mantissa -= 0x1000000;
            return new Java.Lang.Float((float)(mantissa * Math.Pow(10, (sbyte)Value[offset + 3])));
        }
    }

    public sealed class BluetoothGattDescriptor : Java.Lang.Object
    {
        internal static readonly UUID Cccd = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        byte[] value;

        internal BluetoothGattDescriptor(UUID uuid) { Uuid = uuid; }

        /// <summary>The value last written to the peripheral.</summary>
        internal byte[] Written { get; set; }

        public static IList<byte> EnableNotificationValue => new byte[] { 1, 0 };
        public static IList<byte> EnableIndicationValue => new byte[] { 2, 0 };
        public static IList<byte> DisableNotificationValue => new byte[] { 0, 0 };

        public UUID Uuid { get; }
        public byte[] GetValue() => value;
        public bool SetValue(byte[] value) { this.value = value; return true; }
    }

    /// <summary>An RFCOMM link to a classic device; its streams carry the bytes of the run's ClassicDevice.</summary>
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        ClassicDevice.Link link;

        internal BluetoothSocket(BluetoothDevice device) { this.device = device; }

        public bool IsConnected => link != null && link.IsOpen;

        /// <summary>Fails with Java.IO.IOException when the device is not in range.</summary>
        public Task ConnectAsync() => Task.Run(() =>
        {
            if (link != null) throw new Java.IO.IOException("Already connected");
            if (device.Classic == null || !device.Classic.InRange)
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            link = device.Classic.Open();
            BluetoothHost.Broadcast(BluetoothDevice.ActionAclConnected, device);
        });

        public System.IO.Stream InputStream => link?.Input ?? throw new Java.IO.IOException("socket not connected");
        public System.IO.Stream OutputStream => link?.Output ?? throw new Java.IO.IOException("socket not connected");

        public void Close()
        {
            if (link == null || !link.IsOpen) return;
            link.Close();
            BluetoothHost.Broadcast(BluetoothDevice.ActionAclDisconnected, device);
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType { AllMatches = 1 }

    public enum ScanFailure { AlreadyStarted = 1, ApplicationRegistrationFailed = 2 }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi) { Device = device; Rssi = rssi; }
        public BluetoothDevice Device { get; }
        public int Rssi { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        protected ScanCallback() { }
        public virtual void OnBatchScanResults(IList<ScanResult> results) { }
        public virtual void OnScanFailed(ScanFailure errorCode) { }
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
    }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        internal static readonly BluetoothLeScanner Instance = new BluetoothLeScanner();
        BluetoothLeScanner() { }

        /// <summary>Each LE peripheral in range (and each added later) is reported once, on the binder thread.</summary>
        public void StartScan(ScanCallback callback)
        {
            if (!BluetoothHost.StartScan(callback, (device, rssi) => callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(device, rssi))))
                BinderThread.Post(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
        }

        public void StopScan(ScanCallback callback) => BluetoothHost.StopScan(callback);
    }
}
