/*
 * Drives a USB blood-pressure recorder. ConnectAsync looks up the device by vendor and product id,
 * requests permission, waits for the broadcast receiver to call OnPermissionGranted or
 * OnPermissionDenied, then opens the device and claims its first interface. The other operations
 * each encode a command with SyreliaABPCoder, send it through ExecuteCommandAsync and decode the
 * reply, so they need a successful ConnectAsync first. DownloadAsync fetches records one by one
 * and reports progress through DownloadProgressChanged. Disconnect releases the interface and
 * clears the shared connection state.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Com.Lanvaren.Abpm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using garderen.Domain;
using garderen.Droid.Usb;
using garderen.Droid.Utility;
using garderen.Helpers;

namespace garderen.Droid.Helpers
{
    /// <summary>
    /// Talks to the LanvaRen blood-pressure recorder over USB bulk transfers: connect after
    /// permission, send coded commands, decode replies.
    /// </summary>
    public class AbpmLanvaRenHelper : IUsbCallback
    {
        #region Events

        /// <summary>
        /// Raised from DownloadAsync inside its Task.Run work, so handlers run off the UI thread.
        /// </summary>
        public event EventHandler<ProgressEventArgs> DownloadProgressChanged;

        private void FireProgressChanged(ProgressEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Set to true by OnPermissionGranted; ConnectAsync's wait loop polls it, and Disconnect
        /// resets it.
        /// </summary>
        public bool IsDeviceConnected { get; set; }

        #endregion

        #region Private fields

        private readonly Context mContext;

        private UsbDeviceConnection mUsbConnection;
        private UsbInterface mUsbInterface;

        private readonly PendingIntent mPendingIntent;

        /// <summary>
        /// Set by OnPermissionDenied so the wait loop in ConnectAsync can stop. It is cleared
        /// before each permission request.
        /// </summary>
        private bool mPermissionDenied;

        #endregion

        #region Constructors

        public AbpmLanvaRenHelper(Context context)
        {
            Logger.Info("Enter");

            mContext = context;

            // The permission result comes back as a broadcast with this action. The receiver
            // registered below then calls this instance's IUsbCallback methods.
            mPendingIntent = PendingIntent.GetBroadcast(mContext, 0, new Intent(UsbBroadcastReceiver.ACTION_USB_PERMISSION), 0);

            var filter = new IntentFilter(UsbBroadcastReceiver.ACTION_USB_PERMISSION);
            var usbReceiver = new UsbBroadcastReceiver(this);
            mContext.RegisterReceiver(usbReceiver, filter);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Does nothing if already connected. Throws DeviceNotAuthorized when permission is
        /// refused, and DeviceNotConnected when no matching device with a usable interface is
        /// found.
        /// </summary>
        public async Task ConnectAsync()
        {
            Logger.Info("Enter - Is already connected: {0}", IsDeviceConnected);

            if (!IsDeviceConnected)
            {
                var usbManager = (UsbManager)mContext.GetSystemService(Context.UsbService);

                var deviceIterator = usbManager.DeviceList.Values.GetEnumerator();

                /* enumerate each device */
                while (deviceIterator.MoveNext())
                {
                    var device = deviceIterator.Current;

                    /* check if LanvaRen is connected */
                    if (device.VendorId == 8263 && device.ProductId == 769)
                    {
                        mPermissionDenied = false;
                        usbManager.RequestPermission(device, mPendingIntent);

                        // Waits for OnPermissionGranted to set the flag, or OnPermissionDenied to
                        // refuse it.
                        await Task.Run(() =>
                        {
                            // Polls every 10 ms on a worker thread until one of the two callbacks
                            // has set its flag.
                            while (!IsDeviceConnected && !mPermissionDenied)
                            {
                                Thread.Sleep(10);
                            }
                        });

                        if (!IsDeviceConnected)
                        {
                            throw new AbpmException(AbpmException.Type.DeviceNotAuthorized);
                        }

                        // Only the first interface is used. It needs at least two endpoints
                        // because ExecuteCommandAsync reads endpoint 0 as input and endpoint 1 as
                        // output. With fewer, the loop goes on to the remaining devices.
                        mUsbInterface = device.GetInterface(0);

                        if (mUsbInterface.EndpointCount > 1)
                        {
                            mUsbConnection = usbManager.OpenDevice(device);
                            mUsbConnection.ClaimInterface(mUsbInterface, true);
                            return;
                        }
                    }
                }

                throw new AbpmException(AbpmException.Type.DeviceNotConnected);
            }
        }

        public async Task InitializeAsync(SyreliaABPSystemInfo systemInfo)
        {
            Logger.Info("Enter - SystemInfo: {0}", systemInfo);

            var buffer = SyreliaABPCoder.InitializeDevice_cmd(systemInfo);
            var readBuffer = await ExecuteCommandAsync(buffer);

            var result = SyreliaABPCoder.InitializeDevice_reply(readBuffer);
            Logger.Info("Init result: {0}", result);
            // A negative decoded reply is treated as failure.
            if (result < 0)
            {
                throw new AbpmException(AbpmException.Type.InitializeError);
            }
        }

        public async Task SyncTimeAsync()
        {
            Logger.Info("Enter");

            var buffer = SyreliaABPCoder.SyncTime_cmd();
            var readBuffer = await ExecuteCommandAsync(buffer);

            // The decoded result is only logged; nothing is thrown on failure.
            var result = SyreliaABPCoder.SyncTime_reply(readBuffer);
            Logger.Info("Result: {0}", result);
        }

        public async Task<SyreliaABPSystemInfo> GetSystemInfoAsync()
        {
            Logger.Info("Enter");

            var buffer = await ExecuteCommandAsync(SyreliaABPCoder.SystemInfo_cmd);
            SyreliaABPSystemInfo systemInfo = SyreliaABPCoder.GetSystemInfo_reply(buffer);

            Logger.Info("SystemInfo: {0}", systemInfo);

            return systemInfo;
        }

        /// <summary>
        /// Record indexes sent to the device start at 1. For RecordNum 3, progress fires (1,3),
        /// (2,3), (3,3), each before that record is requested. InitTime and the day start and end
        /// times are converted before the RecordNum check, so a parse error throws before
        /// NoDataToDownload.
        /// </summary>
        public async Task<AbpmHolterValue> DownloadAsync(SyreliaABPSystemInfo systemInfo)
        {
            Logger.Info("Record number: {0}", systemInfo.RecordNum);

            return await Task.Run(async () =>
            {
                var returnValue = new AbpmHolterValue
                {
                    RecordingDateTime = DateTime.Parse(systemInfo.InitTime),
                    AbpmHolterMeasurements = new List<AbpmHolterMeasurement>(),
                    DayStartTime = DateHelper.MinutesToUtcTime(systemInfo.DayTimeStart),
                    DayEndTime = DateHelper.MinutesToUtcTime(systemInfo.DayTimeEnd)
                };

                if (systemInfo.RecordNum <= 0)
                {
                    throw new AbpmException(AbpmException.Type.NoDataToDownload);
                }

                for (int i = 0; i < systemInfo.RecordNum; i++)
                {
                    FireProgressChanged(new ProgressEventArgs(i + 1, systemInfo.RecordNum));

                    var buffer = SyreliaABPCoder.GetResultInfo_cmd(i + 1);
                    var readBuffer = await ExecuteCommandAsync(buffer);

                    var resultInfo = SyreliaABPCoder.GetResultInfo_reply(readBuffer);
                    Logger.Info("ResultInfo: {0}", resultInfo);

                    // The device values are cast to short, and the sequence number matches the
                    // 1-based record index.
                    returnValue.AbpmHolterMeasurements.Add(new AbpmHolterMeasurement
                    {
                        SequenceNumber = (short)(i + 1),
                        Systolic = (short)resultInfo.Sbp,
                        Diastolic = (short)resultInfo.Dbp,
                        HeartRate = (short)resultInfo.Hr,
                        RecordingDateTime = DateTime.Parse(resultInfo.DateTime)
                    });
                }

                return returnValue;
            });
        }

        public async Task ResetDevice()
        {
            Logger.Info("Enter");

            // Sends the initialize command with a default-constructed system info and ignores the
            // reply.
            var systemInfo = new SyreliaABPSystemInfo();

            var buffer = SyreliaABPCoder.InitializeDevice_cmd(systemInfo);
            await ExecuteCommandAsync(buffer);
        }

        /// <summary>
        /// Joins the three fields with no separator; name "A", id "12", bed "3" gives "A123".
        /// </summary>
        public string GetPatientId(SyreliaABPSystemInfo systemInfo)
        {
            return $"{systemInfo.PatientName}{systemInfo.PatientID}{systemInfo.BedID}";
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns null when the buffer length is zero or nothing was received; otherwise returns
        /// the received bytes with their count.
        /// </summary>
        private async Task<SyreliaUsbBuffer> ExecuteCommandAsync(SyreliaUsbBuffer buffer)
        {
            return await Task.Run(() =>
            {
                var receivedData = 0;

                var usbEpIn = mUsbInterface.GetEndpoint(0);
                var usbEpOut = mUsbInterface.GetEndpoint(1);

                // The same array is used for sending and receiving, so the reply overwrites the
                // command bytes from offset 0.
                var data = buffer.Data.ToArray();

                if (buffer.Length > 0)
                {
                    // Integer division, so only whole 64-byte blocks are sent: Length 128 gives
                    // two transfers, at offsets 0 and 64.
                    var chunkCount = buffer.Length / 64;

                    for (var i = 0; i < chunkCount; i++)
                    {
                        mUsbConnection.BulkTransfer(usbEpOut, data, i * 64, 64, 3000);
                    }

                    while (true)
                    {
                        // Each read appends at the running offset with a 3000 ms timeout. A return
                        // value below 1 (nothing read, or an error) ends the loop.
                        var status = mUsbConnection.BulkTransfer(usbEpIn, data, receivedData, 64, 3000);

                        if (status < 1) break;

                        receivedData += status;
                    }

                    if (receivedData > 0)
                    {
                        return new SyreliaUsbBuffer
                        {
                            Data = data,
                            Length = (short)receivedData
                        };
                    }

                }

                return null;

            });
        }

        #endregion

        #region Public methods

        public void Disconnect()
        {
            Logger.Info("Enter");

            // The flag is cleared first, so the next ConnectAsync asks for permission again even
            // if no connection was open.
            IsDeviceConnected = false;

            if (mUsbConnection != null)
            {
                mUsbConnection.ReleaseInterface(mUsbInterface);
                mUsbConnection.Close();
                mUsbInterface = null;
                mUsbConnection = null;
            }
        }

        #endregion

        #region IUsbCallback

        /// <summary>
        /// Ends ConnectAsync's wait loop with success.
        /// </summary>
        public void OnPermissionGranted(UsbDevice device)
        {
            Logger.Info("Enter - Device name: {0}", device.DeviceName);

            IsDeviceConnected = true;
        }

        public void OnPermissionDenied(UsbDevice device)
        {
            Logger.Info("Enter - Device name: {0}", device.DeviceName);

            mPermissionDenied = true;
        }

        public void OnDeviceDetached(UsbDevice device)
        {

        }

        public void OnDeviceAttached(UsbDevice device)
        {

        }

        #endregion
    }
}
