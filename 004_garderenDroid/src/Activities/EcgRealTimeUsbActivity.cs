using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Hardware.Usb;
using Android.Content;
using Android.Widget;

using garderen.Domain;
using garderen.Helpers;
using garderen.Droid.Usb;
using garderen.Droid.Interfaces;
using garderen.Droid.Helpers;

namespace garderen.Droid.Activities
{
	/// <summary>
	/// Activity that streams ECG from a USB dongle; parsing is delegated to a protocol helper
	/// chosen from the product id.
	/// </summary>
	[Activity(Label = "EcgRealTimeUsbActivity")]
	public class EcgRealTimeUsbActivity
		: EcgRealTimeBaseActivity, IUsbCallback, IEcgRealTimeData
	{
		/// <summary>
		/// Short bulk-transfer timeout, so the read loop rechecks cancellation often.
		/// </summary>
		private const int USB_TIMEOUT = 50; // ms

		private PendingIntent mPermissionIntent;
		private UsbManager mUsbManager;
		private UsbBroadcastReceiver mUsbReceiver;
		private UsbInterface mUsbInterface;
		private UsbDeviceConnection mUsbConnection;
		private readonly object mConnectionLock = new object();

		private UsbEndpoint mReadEndpoint;
		private UsbEndpoint mWriteEndpoint;

		private EcgDongleBase mEcgDongleProtocol;

		private UsbDevice mLastConnectedDevice;

		protected override IEcgRealTimeData DataParser { get { return this; } }

		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Get Usb Manager
			mUsbManager = (UsbManager)GetSystemService(Context.UsbService);

			// Register broadcast receiver
			mPermissionIntent = PendingIntent.GetBroadcast(this, 0, new Intent(UsbBroadcastReceiver.ACTION_USB_PERMISSION), 0);
			var filter = new IntentFilter(UsbBroadcastReceiver.ACTION_USB_PERMISSION);
			filter.AddAction(UsbManager.ActionUsbDeviceDetached);
			filter.AddAction(UsbManager.ActionUsbDeviceAttached);
			mUsbReceiver = new UsbBroadcastReceiver(this);
			this.RegisterReceiver(mUsbReceiver, filter);

			CheckUsb();
		}

		protected override void Clear()
		{
			if (mEcgDongleProtocol != null)
				mEcgDongleProtocol.Clear();
		}

		protected override void OnDestroy()
		{
			Logger.Info("Enter");
			base.OnDestroy();
			this.UnregisterReceiver(mUsbReceiver);
			CloseConnection();
		}

		private async void CheckUsb()
		{
			await Task.Run(() =>
			{
				// Finish is called from a background thread; the device lookup is skipped after it.
				if (!this.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureUsbHost))
				{
					Logger.Debug(GetString(Resource.String.usb_not_supported));
					ShowToast(GetString(Resource.String.usb_not_supported), ToastLength.Short);
					this.Finish();
					return;
				}

				// Get Ecg Dongle USB device
				var device = mUsbManager.DeviceList.Values.FirstOrDefault(it => IsEcgDongle(it));

				if (device == null)
				{
					this.RunOnUiThread(() =>
					{
						UIHelper.ShowToast(this, GetString(Resource.String.device_not_found), ToastLength.Short);
					});
				}
				else if (!mUsbManager.HasPermission(device))
				{
					// The result arrives asynchronously via the receiver, through
					// OnPermissionGranted or OnPermissionDenied.
					mUsbManager.RequestPermission(device, mPermissionIntent);
				}
				else
				{
					OpenConnection(device);
				}
			});
		}

		#region IUsbCallback interface implementation

		public void OnPermissionGranted(UsbDevice device)
		{
			Logger.Info("Enter");
			try
			{
				if (IsEcgDongle(device) && device.InterfaceCount > 0)
				{
					OpenConnection(device);
				}
			}
			catch (Exception exc)
			{
				ManageError(exc, null, true, true);
			}
		}

		public void OnPermissionDenied(UsbDevice device)
		{
			Logger.Info("Enter");
			ShowToast(GetString(Resource.String.allow_usb_access_to_use_function), ToastLength.Long);
			this.Finish();
		}

		public void OnDeviceAttached(UsbDevice device)
		{
			Logger.Info("Enter");
			if (IsEcgDongle(device))
			{
				mUsbManager.RequestPermission(device, mPermissionIntent);
			}
		}

		public void OnDeviceDetached(UsbDevice device)
		{
			Logger.Info("Enter");
			if (IsEcgDongle(device))
			{
				DeviceDisconnectedAsync();
			}
		}

		#endregion

		private bool IsEcgDongle(UsbDevice device)
		{
			// Accepts only the known vendor with either the 6-lead or 12-lead product id.
			return device.VendorId == EcgDongleBase.mVENDOR_ID &&
				(device.ProductId == EcgDongleBase.mP6LEAD_PRODUCT_ID ||
				device.ProductId == EcgDongleBase.mP12LEAD_PRODUCT_ID);
		}

		/// <summary>
		/// The protocol helper is replaced only when the vendor or product changes, so state such
		/// as MaxPacketSize carries over on reconnect to the same model.
		/// </summary>
		private void OpenConnection(UsbDevice device)
		{
			// Instantiates just one time for device
			if (mLastConnectedDevice == null ||
				(mLastConnectedDevice.VendorId != device.VendorId || mLastConnectedDevice.ProductId != device.ProductId))
			{
				if (device.ProductId == EcgDongleBase.mP6LEAD_PRODUCT_ID)
				{
					mEcgDongleProtocol = new EcgDongle6LeadsHelper();
				}
				else if (device.ProductId == EcgDongleBase.mP12LEAD_PRODUCT_ID)
				{
					mEcgDongleProtocol = new EcgDongle12LeadsHelper();
				}
			}

			mUsbInterface = device.GetInterface(0);
			// At least two endpoints are required, read at index 0 and write at index 1; otherwise
			// nothing is opened and streaming never starts.
			if (mUsbInterface.EndpointCount > 1)
			{
				mUsbConnection = mUsbManager.OpenDevice(device);
				mUsbConnection.ClaimInterface(mUsbInterface, true);

				mReadEndpoint = mUsbInterface.GetEndpoint(0);
				mWriteEndpoint = mUsbInterface.GetEndpoint(1);

				mLastConnectedDevice = device;

				DeviceConnectionDone();
			}
		}

		/// <summary>
		/// Return raw data received from USB dongle
		/// </summary>
		/// <returns></returns>
		public Task AcquireDataAsync()
		{
			Logger.Info("Enter");
			return Task.Run(() =>
			{
				// The read loop keeps its own reference, as OnDestroy may close and clear the field
				// while it runs.
				var connection = mUsbConnection;

				// Get "Stop" command package
				var stopData = mEcgDongleProtocol.CreateStopCommandPackage();

				// Get "Start" command package
				var startData = mEcgDongleProtocol.CreateStartCommandPackage();

				var packetSize = mReadEndpoint.MaxPacketSize;
				// The protocol needs the real packet size to split buffers into records.
				mEcgDongleProtocol.MaxPacketSize = packetSize;

				// Read buffer
				var buffer = new byte[packetSize];
				int length = -1;

				// Start command
				connection.BulkTransfer(mWriteEndpoint, startData, startData.Length, USB_TIMEOUT);

				Stopwatch timer = Stopwatch.StartNew();

				// Read loop
				while (!EcgRealTimeHelper.Instance.CancellationTokenSource.IsCancellationRequested)
				{
					try
					{
						// Read from Usb dongle
						length = connection.BulkTransfer(mReadEndpoint, buffer, buffer.Length, USB_TIMEOUT);

						// A timeout returns a negative value and is skipped; the loop keeps
						// polling until cancellation.
						if (length > 0)
						{
							// Only the bytes this read returned are kept, in an array of their own,
							// since the next read reuses the buffer.
							var data = new byte[length];
							Array.Copy(buffer, data, length);

							if (UserPreferences.Instance.EcgShowRealTime == Enable.Yes)
							{
								// Save raw data to memory
								EcgRealTimeHelper.Instance.RawDataBytes.Put(data);
							}

							if (EcgRealTimeHelper.Instance.StartRecording)
							{
								// Save raw data to memory
								EcgRealTimeHelper.Instance.FullRawDataBytes.AddRange(data);
							}
						}
					}
					catch (Exception exc)
					{
						// Transfer errors are logged and do not stop streaming.
						Logger.Error(exc, "");
					}
				}
				Logger.Info("Operation completed/cancelled");

				// Stop
				length = connection.BulkTransfer(mWriteEndpoint, stopData, stopData.Length, USB_TIMEOUT);
				Logger.Info("Stop command send: {0}", length > 0);

				CloseConnection();
			});
		}

		private void CloseConnection()
		{
			Logger.Info("Enter");
			// Close connection; OnDestroy and the read loop may both get here, so one at a time.
			lock (mConnectionLock)
			{
				if (mUsbConnection != null && mUsbInterface != null)
				{
					mUsbConnection.ReleaseInterface(mUsbInterface);
					mUsbConnection.Close();
					mUsbInterface = null;
					mUsbConnection = null;
				}
			}
		}

		/// <summary>
		/// Start parsing raw data from received list of byte
		/// </summary>
		/// <param name="rawBytes"></param>
		/// <param name="leads"></param>
		public void ParseData(byte[] rawBytes, ref List<double>[] leads)
		{
			if (mEcgDongleProtocol != null)
				mEcgDongleProtocol.ParseRealTimeData(rawBytes, ref leads);
		}

		/// <summary>
		/// Start parsing raw data from received array of list of byte
		/// </summary>
		/// <param name="rawBytes"></param>
		/// <param name="leads"></param>
		public void ParseData(List<byte[]> rawBytes, ref List<double>[] leads)
		{
			if (mEcgDongleProtocol != null)
			{
				foreach (var buffer in rawBytes)
				{
					mEcgDongleProtocol.ParseRealTimeData(buffer, ref leads);
				}
			}
		}

		/// <summary>
		/// Start parsing raw data from received list of bytes
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public EcgData ParseData(List<byte> bytes)
		{
			// Throws if no protocol helper has been created yet, unlike the null-guarded
			// overloads.
			return mEcgDongleProtocol.ParseData(bytes);
		}

		/// <summary>
		/// Return leads count
		/// </summary>
		/// <returns></returns>
		public int GetNumberOfLeads()
		{
			// Returns 0 until a dongle has been identified.
			if (mEcgDongleProtocol == null)
				return 0;

			return mEcgDongleProtocol.GetLeadsCount();
		}

		/// <summary>
		/// Return samples per second
		/// </summary>
		/// <returns></returns>
		public int GetSamplesPerSecond()
		{
			if (mEcgDongleProtocol == null)
				return 0;

			return mEcgDongleProtocol.SamplingFrequency;
		}
	}
}
