/*
 * Opens and talks to one Android USB serial device picked by vendor and product id. OpenConnection
 * finds a matching driver and requests permission. The answer comes back through the registered
 * broadcast receiver as OnPermissionGranted or OnPermissionDenied. On a grant, the helper opens
 * port 0 at 115200 baud, 8 data bits, 1 stop bit, no parity, then raises PermissionGranted.
 * ExecuteCommandAsync relies on that open port, and CloseConnection releases it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Driver;
using garderen.Droid.Usb;

namespace garderen.Helpers
{
    public class COMSerialHelper : IUsbCallback
    {
        protected PendingIntent mPermissionIntent;
        protected UsbBroadcastReceiver mUsbReceiver;

        private readonly UsbManager mUsbManager;

        private IUsbSerialDriver mUsbSerialDriver;
        private IUsbSerialPort mUsbSerialPort;
        private UsbDeviceConnection mUsbDeviceConnection;
        /// <summary>
        /// Set only in OnPermissionGranted, and it sizes the read buffer in ExecuteCommandAsync.
        /// </summary>
        private int mMaxPacketSize;

        private readonly int mVendorId;
        private readonly int mProductId;

        public event EventHandler PermissionGranted;
        public event EventHandler PermissionDenied;
        public event EventHandler PermissionError;

        public COMSerialHelper(Context context, int vendorId, int productId)
        {
            mVendorId = vendorId;
            mProductId = productId;
            mUsbManager = context.GetSystemService(Context.UsbService) as UsbManager;

            // The receiver is built with this object as its callback, so permission broadcasts for
            // this action reach OnPermissionGranted or OnPermissionDenied here.
            mPermissionIntent = PendingIntent.GetBroadcast(context, 0, new Intent(UsbBroadcastReceiver.ACTION_USB_PERMISSION), 0);
            IntentFilter filter = new IntentFilter(UsbBroadcastReceiver.ACTION_USB_PERMISSION);
            mUsbReceiver = new UsbBroadcastReceiver(this);
            context.RegisterReceiver(mUsbReceiver, filter);
        }

        public async Task<bool> OpenConnection()
        {
            Logger.Info("Enter");

            var drivers = await UsbSerialProber.DefaultProber.FindAllDriversAsync(mUsbManager);
            // Only the first driver whose device matches both ids is used; any other matches are
            // ignored.
            mUsbSerialDriver = drivers.FirstOrDefault(d => d.Device.VendorId == mVendorId && d.Device.ProductId == mProductId);

            if (mUsbSerialDriver == null)
            {
                return false;
            }

            // Returning true only means permission was requested. The port is opened later, so
            // callers should wait for PermissionGranted before sending commands.
            mUsbManager.RequestPermission(mUsbSerialDriver.Device, mPermissionIntent);

            return true;
        }

        public async Task<byte[]> ExecuteCommandAsync(byte[] command, int timeoutMilliseconds = 1000)
        {
            Logger.Info("Enter");
            Logger.Debug($"Command (HEX): {BytesHelper.BytesToHexString(command)}");

            Stopwatch watch = Stopwatch.StartNew();

            return await Task.Run(() =>
            {
                var list = new List<byte>();
                // mMaxPacketSize stays zero until OnPermissionGranted has run.
                var buffer = new byte[mMaxPacketSize];
                var count = 0;

                mUsbSerialPort.Write(command, timeoutMilliseconds);

                // Reading stops at the first read that returns zero or fewer bytes, so the elapsed
                // time includes that last read's wait of up to timeoutMilliseconds.
                while ((count = mUsbSerialPort.Read(buffer, timeoutMilliseconds)) > 0)
                {
                    list.AddRange(buffer.Take(count));
                }

                byte[] responseBytes = list.ToArray();

                Logger.Debug($"Response(HEX): {BytesHelper.BytesToHexString(responseBytes)}");
                Logger.Info($"Elapsed time(ms): {watch.ElapsedMilliseconds}");

                return responseBytes;
            });
        }

        public void CloseConnection()
        {
            Logger.Info("Enter");

            // These null checks let the method be called even when no port or connection was ever
            // opened.
            if (mUsbSerialPort != null)
            {
                mUsbSerialPort.Close();
            }

            if (mUsbDeviceConnection != null)
            {
                mUsbDeviceConnection.Close();
            }
        }

        public void OnPermissionGranted(UsbDevice device)
        {
            Logger.Info($"Device name: {device.DeviceName}");

            // The packet size comes from endpoint 0 of interface 0 only.
            mMaxPacketSize = device.GetInterface(0).GetEndpoint(0).MaxPacketSize;

            Logger.Info($"Max packet size: {mMaxPacketSize}");

            mUsbDeviceConnection = mUsbManager.OpenDevice(device);

            // With no usable port, the device connection above stays open while mUsbSerialPort
            // stays unset, and only PermissionError is raised.
            if ((mUsbSerialDriver != null) && (mUsbSerialDriver.Ports != null) && (mUsbSerialDriver.Ports.Count > 0))
            {
                mUsbSerialPort = mUsbSerialDriver.Ports[0];
                mUsbSerialPort.Open(mUsbDeviceConnection);
				Thread.Sleep(200);
                mUsbSerialPort.SetParameters(115200, 8, StopBits.One, Parity.None);

                FirePermissionGranted(new EventArgs());
            }                
            else
            {                
                Logger.Warn("Driver or ports are null");

                FirePermissionError(new EventArgs());
            }
        }

        public void OnPermissionDenied(UsbDevice device)
        {
            Logger.Info($"Device name: {device.DeviceName}");

            FirePermissionDenied(new EventArgs());
        }

        /// <summary>
        /// These raisers are protected virtual, so a subclass can change how the events are raised.
        /// </summary>
        protected virtual void FirePermissionGranted(EventArgs e)
        {
            PermissionGranted?.Invoke(this, e);
        }

        protected virtual void FirePermissionDenied(EventArgs e)
        {
            PermissionDenied?.Invoke(this, e);
        }

        protected virtual void FirePermissionError(EventArgs e)
        {
            PermissionError?.Invoke(this, e);
        }

        /// <summary>
        /// Attach and detach do nothing, so a detached device keeps its port and connection until
        /// CloseConnection is called.
        /// </summary>
        public void OnDeviceDetached(UsbDevice device)
        {
            
        }

        public void OnDeviceAttached(UsbDevice device)
        {
            
        }
    }
}
