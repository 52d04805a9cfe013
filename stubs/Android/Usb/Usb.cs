// Stand-in of Android.Hardware.Usb for the Android host stand-in: the devices a run attaches
// (Android.Devices.UsbHost), their permission broadcast, and bulk transfers that take the bytes
// the run queued and hand the app's bytes to the run.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Devices;

namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object
    {
        UsbManager() { }

        public static string ActionUsbDeviceAttached => "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public static string ActionUsbDeviceDetached => "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public static string ExtraDevice => "device";
        public static string ExtraPermissionGranted => "permission";

        /// <summary>The attached devices by device name.</summary>
        public IDictionary<string, UsbDevice> DeviceList => UsbHost.Attached.ToDictionary(d => d.Device.DeviceName, d => d.Device);

        public bool HasPermission(UsbDevice device) => device.Permitted;

        /// <summary>
        /// Asks the user: the answer (the device's GrantPermission, true unless a run says no) is sent
        /// as the pending intent's broadcast with ExtraDevice and ExtraPermissionGranted.
        /// </summary>
        public void RequestPermission(UsbDevice device, PendingIntent pi)
        {
            bool granted = device.Plug.GrantPermission;
            if (granted) device.Permitted = true;
            var answer = new Intent(pi.Intent.Action);
            answer.PutExtra(ExtraDevice, device);
            answer.PutExtra(ExtraPermissionGranted, granted);
            (pi.Context ?? Application.Context).SendBroadcast(answer);
        }

        /// <summary>A connection to the device, or null once it is detached.</summary>
        public UsbDeviceConnection OpenDevice(UsbDevice device) => device.Plug.IsAttached ? new UsbDeviceConnection(device) : null;
    }

    public class UsbDevice : Java.Lang.Object
    {
        readonly UsbInterface[] interfaces;

        internal UsbDevice(AttachedUsbDevice plug, string deviceName, int vendorId, int productId, int maxPacketSize)
        {
            Plug = plug;
            DeviceName = deviceName;
            VendorId = vendorId;
            ProductId = productId;
            interfaces = new[] { new UsbInterface(new UsbEndpoint(true, maxPacketSize), new UsbEndpoint(false, maxPacketSize)) };
        }

        internal AttachedUsbDevice Plug { get; }
        internal bool Permitted { get; set; }

        public string DeviceName { get; }
        public int VendorId { get; }
        public int ProductId { get; }
        public int InterfaceCount => interfaces.Length;
        public UsbInterface GetInterface(int index) => interfaces[index];

        public override string ToString() => $"UsbDevice[mName={DeviceName},mVendorId={VendorId},mProductId={ProductId}]";
    }

    /// <summary>Endpoint 0 is the bulk IN endpoint (device to app), endpoint 1 the bulk OUT endpoint.</summary>
    public class UsbInterface : Java.Lang.Object
    {
        readonly UsbEndpoint[] endpoints;
        internal UsbInterface(params UsbEndpoint[] endpoints) { this.endpoints = endpoints; }
        public int EndpointCount => endpoints.Length;
        public UsbEndpoint GetEndpoint(int index) => endpoints[index];
    }

    public class UsbEndpoint : Java.Lang.Object
    {
        internal UsbEndpoint(bool isIn, int maxPacketSize) { IsIn = isIn; MaxPacketSize = maxPacketSize; }
        internal bool IsIn { get; }
        public int MaxPacketSize { get; }
    }

    public class UsbDeviceConnection : Java.Lang.Object
    {
        readonly UsbDevice device;
        bool closed;

        internal UsbDeviceConnection(UsbDevice device) { this.device = device; }

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout) => BulkTransfer(endpoint, buffer, 0, length, timeout);

        /// <summary>
        /// IN: waits up to timeout ms (0 = no limit) for the next queued bytes and copies at most length
        /// of them (the rest stay queued); OUT: gives the bytes to the device. The count, or -1 on
        /// time-out, a detached device or a closed connection.
        /// </summary>
        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout)
        {
            if (buffer == null ? length != 0 : offset < 0 || length < 0 || offset + length > buffer.Length)
                throw new Java.Lang.IllegalArgumentException("Buffer start or length out of bounds.");
            if (closed) return -1;
            return endpoint.IsIn ? device.Plug.Read(buffer, offset, length, timeout) : device.Plug.Write(buffer, offset, length);
        }

        public bool ClaimInterface(UsbInterface intf, bool force) => !closed;
        public bool ReleaseInterface(UsbInterface intf) => !closed;
        public void Close() => closed = true;
    }
}
