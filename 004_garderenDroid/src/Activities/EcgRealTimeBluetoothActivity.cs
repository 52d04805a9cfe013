using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;

using Android.Support.V4.Content;

using Android.Widget;
using Java.Util;

using garderen.Domain;
using garderen.Helpers;
using garderen.Droid.Bluetooth;
using garderen.Droid.Helpers;
using garderen.Droid.Interfaces;

namespace garderen.Droid.Activities
{
	/// <summary>
	/// Activity that streams ECG samples from a Bluetooth recorder and decodes them into 12 leads;
	/// it acts as its own data parser and Bluetooth receiver callback.
	/// </summary>
	[Activity(Label = "EcgRealTimeBluetoothActivity")]
	public class EcgRealTimeBluetoothActivity
		: EcgRealTimeBaseActivity, IEcgRealTimeData, IBluetoothReceiver
	{
		#region Private const (static) fields
		private const int REQUEST_ENABLE_BLUETOOTH_SERVICES = 1;
		private const int REQUEST_LOCATION_PERMISSION = 3;

		// Correction factor
		private const float CALIBRATION_FACTOR = 1.46f;
		// BT module resolution in mvolt
		private const float RESOLUTION_MVOLT = 0.0025f;

		// Final ECG signal resolution considering correction factor applied
		private const float CALIBRATED_RESOLUTION_MVOLT = 0.00365f;

		/// <summary>
		/// Each sample is 2 bytes: the high nibble of the first byte is the channel number (0-15)
		/// and the remaining 12 bits are the value (0-4095).
		/// </summary>
		private const int CHANNEL_COUNT = 8;  // Max number of recorded channels
		private const int LEADS_COUNT = 12;   // Max number of leads
		private const int SAMPLES_PER_SECOND = 500;  // Frequency

		#endregion

		#region Private fields
		BroadcastReceiver mReceiver;                // Bluetooth receiver
		BluetoothAdapter mBluetoothAdapter;         // Bluetooth adapter
		BluetoothSocket mSocket;                    // Bluetooth socket
		Stream mInputStream, mOutputStream;      // Bluetooth stream
		bool mDeviceFound;                          // Device found flag

		// List of channels extracted from byte
		List<List<double>> mChannels;

		/// <summary>
		/// The base activity parses through this property, so the 8-channel decoding below applies
		/// only to the Bluetooth path.
		/// </summary>
		protected override IEcgRealTimeData DataParser { get { return this; } }

		#endregion

		#region Life-cycle Methods

		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Register broadcast receiver
			mReceiver = new BluetoothReceiver(this);
			// Both ActionFound and ActionDiscoveryFinished must be registered, or
			// OnDiscoveryFinished never fires and the activity waits forever when no device is
			// found.
			var filter = new IntentFilter(BluetoothDevice.ActionFound);
			filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
			this.RegisterReceiver(mReceiver, filter);

			CheckBluetooth();
		}

		protected override void OnDestroy()
		{
			Logger.Info("Enter");
			base.OnDestroy();
			if (mReceiver != null)
				this.UnregisterReceiver(mReceiver);

			// Closing here releases the socket even when the read loop was never started or never
			// cancelled.
			CloseConnection();
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			Logger.Info("Enter");
			base.OnActivityResult(requestCode, resultCode, data);
			// Enabling Bluetooth continues to the location-permission check; any other result
			// closes the screen.
			if (requestCode == REQUEST_ENABLE_BLUETOOTH_SERVICES)
			{
				if (resultCode == Result.Ok)
					CheckLocationPermission();
				else
					Finish();
			}
		}

		#endregion

		#region Private methods

		protected void CheckBluetooth()
		{
			Logger.Info("Enter");
			try
			{
				// DefaultAdapter is null on hardware without Bluetooth; the null branch finishes
				// the activity before any adapter call is made.
				mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;

				if (mBluetoothAdapter == null)
				{
					ShowToast(GetString(Resource.String.bt_not_supported), ToastLength.Short);
					Logger.Warn(GetString(Resource.String.bt_not_supported));
					this.Finish();
				}
				else
				{
					Logger.Info(GetString(Resource.String.bt_supported));
					if (!mBluetoothAdapter.IsEnabled)
					{
						// Bluetooth adapter isn't enabled
						var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
						// The scan resumes only through the activity result for this request code;
						// that handler must call CheckLocationPermission.
						this.StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BLUETOOTH_SERVICES);
					}
					else
					{
						CheckLocationPermission();
					}
				}
			}
			catch (Exception exc)
			{
				ManageError(exc, null, true, true);
			}
		}

		private void CheckLocationPermission()
		{
			Logger.Info("Enter");
			// On this API level, discovery results are only delivered when coarse location is
			// granted, so the scan is gated on it.
			if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
			{
				RequestPermissions(new string[] { Android.Manifest.Permission.AccessCoarseLocation }, REQUEST_LOCATION_PERMISSION);
			}
			else
			{
				ScanBluetoothDevices(true);
			}
		}

		private void ScanBluetoothDevices(bool enable)
		{
			Logger.Info("Enter - Enable: {0}", enable);
			if (enable)
				StartScanBluetoothDevices();
			else
				StopScanBluetoothDevices();
		}

		private void StartScanBluetoothDevices()
		{
			Logger.Info("Enter");
			try
			{
				mPrefixedRecProgressText.Text = GetString(Resource.String.bt_discovering_device);

				// Discovering Bluetooth devices
				bool discovering = mBluetoothAdapter.StartDiscovery();
				if (!discovering)
				{
					ShowToast(GetString(Resource.String.bt_discovery_failed), ToastLength.Short);
					Logger.Warn(GetString(Resource.String.bt_discovery_failed));
					this.Finish();
				}
			}
			catch (Exception exc)
			{
				ManageError(exc, null, true, true);
			}
		}

		private void StopScanBluetoothDevices()
		{
			Logger.Info("Enter");

			try
			{
				// Stop Bluetooth devices discovery
				bool cancelled = mBluetoothAdapter.CancelDiscovery();
				if (!cancelled)
				{
					ShowToast(GetString(Resource.String.bt_discovery_failed), ToastLength.Short);
					Logger.Warn(GetString(Resource.String.bt_discovery_failed));
					this.Finish();
				}
			}
			catch (Exception exc)
			{
				ManageError(exc, null, true, true);
			}
		}

		public void OnDeviceFound(BluetoothDevice device)
		{
			if (device != null)
			{
				Logger.Info("Device found: {0} ({1})", device.Name, device.Address);

				// mDeviceFound stops a second matching device, or a repeated ActionFound
				// broadcast, from opening a second socket while a connection is in progress.
				if (IsEcgDevice(device) && !mDeviceFound)
				{
					var authorized = IsValidSerialNumber(device);
					if (authorized)
					{
						// Fire-and-forget: exceptions are handled inside ConnectAsync, so the
						// returned task is not awaited.
						ConnectAsync(device);
					}
					else
					{
						UIHelper.ShowToast(this, GetString(Resource.String.device_not_authorized), ToastLength.Short);
						this.Finish();
					}
				}
			}
		}

		public void OnDiscoveryFinished()
		{
			Logger.Info("Enter - Device found: {0}", mDeviceFound);
			// Discovery also finishes when ConnectAsync cancels it; mDeviceFound is already true
			// then, so the activity is not closed.
			if (!mDeviceFound)
			{
				Logger.Warn("Device not found!");
				UIHelper.ShowToast(this, GetString(Resource.String.ecg_bluetooth_not_connected), ToastLength.Short);
				this.Finish();
			}
		}

		/// <summary>
		/// Device connected to the Bluetooth adapter
		/// </summary>
		/// <param name="device"></param>
		public void OnDeviceConnected(BluetoothDevice device)
		{
			Logger.Info("Enter - Device: {0}", device);
			if (device != null && IsEcgDevice(device) && IsValidSerialNumber(device))
				ConnectAsync(device);
		}

		public void OnDeviceDisconnected(BluetoothDevice device)
		{
			Logger.Info("Enter - Device: {0}", device);
			// Nothing to do..
		}

		/// <summary>
		/// Check if the device is compatible
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		private bool IsEcgDevice(BluetoothDevice device)
		{
			// Only devices whose advertised name ends with this suffix are accepted; a null or
			// empty name is rejected before EndsWith is called.
			return !String.IsNullOrEmpty(device.Name) && device.Name.EndsWith("ABX M-ECG");
		}

		/// <summary>
		/// Device serial number must greater than a certain value to be supported
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public bool IsValidSerialNumber(BluetoothDevice device)
		{
			Logger.Info("Enter");
			// Assumes the name starts with a 5-digit serial, e.g. "45012 ABX M-ECG" gives 45012,
			// which is accepted. A prefix that is not a number gives 0, which is refused; the name
			// ends with the 9-character suffix, so it has 5 characters to read.
			int.TryParse(device.Name.Substring(0, 5), out var serialNumber);
			Logger.Info("Device serial number: {0}", serialNumber);
			var isValid = serialNumber >= 45000;
			Logger.Info("Is serial number valid: {0}", isValid);

			return isValid;
		}

		public async Task ConnectAsync(BluetoothDevice device)
		{
			Logger.Info("Connect to device: {0} ({1})", device.Name, device.Address);
			try
			{
				// Set before the first await so that discovery callbacks arriving during the
				// connect are ignored.
				mDeviceFound = true;

				// Cancel discovery to improve connection speed
				if (mBluetoothAdapter.IsDiscovering)
					mBluetoothAdapter.CancelDiscovery();

				mPrefixedRecProgressText.Text = GetString(Resource.String.bt_connecting_device);

				// Service UUID
				UUID uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

				// Connect to the remote device using a profile with the specified UUID
				mSocket = device.CreateRfcommSocketToServiceRecord(uuid);

				if (mSocket == null)
				{
					ShowToast(GetString(Resource.String.bt_socket_failed), ToastLength.Short);
					Logger.Warn(GetString(Resource.String.bt_socket_failed));
					this.Finish();
				}

				// Connect device
				await mSocket.ConnectAsync();

				// The streams are valid only after ConnectAsync completes; AcquireDataAsync writes
				// to mOutputStream without a null check.
				mInputStream = mSocket.InputStream;
				mOutputStream = mSocket.OutputStream;

				DeviceConnectionDone();
			}
			catch (Java.IO.IOException ioExc)
			{
				Logger.Error(ioExc, "");
				ShowToast(GetString(Resource.String.bt_connect_failed), ToastLength.Short);
				this.Finish();
			}
			catch (Exception exc)
			{
				ManageError(exc, null, true, true);
			}
		}

		/// <summary>
		/// Parse acquired ECG data from byte to matrix double
		/// </summary>
		/// <param name="rawBytes"></param>
		/// <param name="leads"></param>
		public void ParseData(byte[] rawBytes, ref List<double>[] leads)
		{
			int i = 0;

			// Reads bytes in pairs; this overload decodes each pair but writes nothing into leads.
			while (i < rawBytes.Length)
			{
				byte tempByteA = rawBytes[i++];
				byte tempByteB = rawBytes[i++];

				// Process 2 bytes
				int channelNo = tempByteA >> 4;
				int channelValueInt = ((tempByteA & 0xF) << 8) + tempByteB;
			}
		}

		public Task AcquireDataAsync()
		{
			Logger.Info("Enter");
			return Task.Run(() =>
			{
				// ECG startup command
				var ecgStartupCommand = Convert.ToByte('a');
				var command = new byte[] { ecgStartupCommand };

				// The recorder streams nothing until it receives the start command.
				mOutputStream.Write(command, 0, command.Length);

				// Read data from streaming
				var numBytes = 64; // bytes returned from read()
				// Each read's bytes are copied out of the buffer, which the next read reuses.
				var data = new byte[numBytes];
				int bytes = 0; // return value of read()

				// Maintaince of live connection with BT device
				var keepAliveCts = new CancellationTokenSource();

				// receive thread for reading data
				Task.Run(() =>
				{
					// ECG keep alive command
					byte[] keepAliveData = new byte[1];
					// Sends a single zero byte every 2 s for as long as the socket is open or
					// until the read loop ends.
					while (mSocket.IsConnected && !keepAliveCts.IsCancellationRequested)
					{
						Thread.Sleep(2000);
						Logger.Debug("Bluetooth Keep Alive command");
						mOutputStream.Write(keepAliveData, 0, keepAliveData.Length);
					}
				});

				// Keep listening to the Input Stream until something cancels operation
				while (!EcgRealTimeHelper.Instance.CancellationTokenSource.IsCancellationRequested)
				{
					// Read from the InputStream
					bytes = mInputStream.Read(data, 0, data.Length);
					var received = new byte[bytes];
					Array.Copy(data, received, bytes);
					// Live display and recording are independent; one buffer can go to both
					// stores.
					if (UserPreferences.Instance.EcgShowRealTime == Enable.Yes)
					{
						EcgRealTimeHelper.Instance.RawDataBytes.Put(received);
					}
					if (EcgRealTimeHelper.Instance.StartRecording)
					{
						// Save raw data to memory
						EcgRealTimeHelper.Instance.FullRawDataBytes.AddRange(received);
					}
				}

				// Stop keep alive
				keepAliveCts.Cancel();

				// Send ECG stop command
				var ecgStopCommand = Convert.ToByte(27);
				// The stop command is sent after the keep-alive is cancelled, then the connection
				// is closed.
				command = new byte[] { ecgStopCommand };
				mOutputStream.Write(command, 0, command.Length);

				Logger.Warn("Operation canceled!");
				CloseConnection();
			});
		}

		private void CloseConnection()
		{
			Logger.Info("Enter");
			if (mInputStream != null)
			{
				mInputStream.Close();
				mInputStream = null;
			}
			if (mOutputStream != null)
			{
				mOutputStream.Close();
				mOutputStream = null;
			}
			if (mSocket != null)
			{
				mSocket.Close();
				mSocket = null;
			}
			// Reset so that a new discovery can connect again.
			mDeviceFound = false;
		}

		/// <summary>
		/// Return number of leads (12)
		/// </summary>
		/// <returns></returns>
		public int GetNumberOfLeads()
		{
			return LEADS_COUNT;
		}

		/// <summary>
		/// Return samples per second (500)
		/// </summary>
		/// <returns></returns>
		public int GetSamplesPerSecond()
		{
			return SAMPLES_PER_SECOND;
		}

		public void ParseData(List<byte[]> rawBytes, ref List<double>[] leads)
		{
			foreach (var buffer in rawBytes)
			{
				ParseData(buffer, ref leads);
			}
		}

		/// <summary>
		/// Convert received data from byte array to EcgData
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		EcgData IEcgRealTimeData.ParseData(List<byte> bytes)
		{
			Logger.Info("Enter");
			var sw = System.Diagnostics.Stopwatch.StartNew();
			// Values are regrouped by channel before the leads are computed; channels can end up
			// with different lengths.
			ParseDataInternal(bytes.ToArray());

			var waves = CalculateLeads();
			var ecgData = new EcgData()
			{
				Waves = waves,
				NumberOfSignals = EcgRealTimeBluetoothActivity.LEADS_COUNT,
				SamplesPerSecond = EcgRealTimeBluetoothActivity.SAMPLES_PER_SECOND,
				NumberOfSamples = GetMinCount()
			};
			Logger.Debug("Elapsed time(ms): {0}", sw.ElapsedMilliseconds);
			return ecgData;
		}

		/// <summary>
		/// Extract the 8 channels from byte list
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		private void ParseDataInternal(byte[] bytes)
		{
			Logger.Info("Enter");
			// Rebuilt on every call, so parsing is not incremental across calls.
			mChannels = new List<List<double>>();

			// Scans the full byte array once per channel: 8 passes in total, each keeping only the
			// pairs for that channel.
			for (int i = 0; i < CHANNEL_COUNT; ++i)
			{
				mChannels.Add(new List<double>());
				int j = 0;
				// The bound bytes.Length - 1 skips a trailing odd byte instead of reading past the
				// end.
				while (j < bytes.Length - 1)
				{
					byte tempByteA = bytes[j++];
					byte tempByteB = bytes[j++];

					// Process 2 bytes
					int channelNo = tempByteA >> 4;

					if (channelNo == i)
					{
						int channelValueInt = ((tempByteA & 0xF) << 8) + tempByteB;
						mChannels[i].Add(channelValueInt);
					}
				}
			}
		}

		/// <summary>
		/// Calculate the 12 leads according to the matrix of the 8 received channels
		/// </summary>
		/// <returns></returns>
		private double[][] CalculateLeads()
		{
			Logger.Info("Enter");
			// Every lead is truncated to the shortest channel, so all 12 arrays have equal length.
			int numberOfDataPerChannel = GetMinCount();

			var leads = new double[LEADS_COUNT][];
			for (int i = 0; i < leads.Length; ++i)
			{
				leads[i] = new double[numberOfDataPerChannel];
			}

			for (int i = 0; i < numberOfDataPerChannel; ++i)
			{
				// Raw counts are converted to millivolts: for example, 1000 counts * 0.00365 =
				// 3.65 mV. The factor equals 0.0025 * 1.46.
				double electrodeI = mChannels[0][i] * CALIBRATED_RESOLUTION_MVOLT;
				double electrodeII = mChannels[1][i] * CALIBRATED_RESOLUTION_MVOLT;
				// Calculate leads according to the Bluetooth module protocol
				for (int j = 0; j < LEADS_COUNT; j++)
				{
					switch (j)
					{
						case 0:
							leads[j][i] = electrodeI;
							break;
						case 1:
							leads[j][i] = electrodeII;
							break;
						case 2:
							// Leads 2-5 are derived from the first two: II-I, -(I+II)/2, I-II/2
							// and II-I/2.
							leads[j][i] = electrodeII - electrodeI;
							break;
						case 3:
							leads[j][i] = (-electrodeI - electrodeII) * 0.5f;
							break;
						case 4:
							leads[j][i] = electrodeI - (electrodeII * 0.5f);
							break;
						case 5:
							leads[j][i] = electrodeII - (electrodeI * 0.5f);
							break;
						case 6:
							// Chest leads 6-11 use channels 2-7, each minus (I+II)/3 as a common
							// reference.
							leads[j][i] = (mChannels[2][i] * CALIBRATED_RESOLUTION_MVOLT) - ((electrodeI + electrodeII) / 3d);
							break;
						case 7:
							leads[j][i] = (mChannels[3][i] * CALIBRATED_RESOLUTION_MVOLT) - ((electrodeI + electrodeII) / 3d);
							break;
						case 8:
							leads[j][i] = (mChannels[4][i] * CALIBRATED_RESOLUTION_MVOLT) - ((electrodeI + electrodeII) / 3d);
							break;
						case 9:
							leads[j][i] = (mChannels[5][i] * CALIBRATED_RESOLUTION_MVOLT) - ((electrodeI + electrodeII) / 3d);
							break;
						case 10:
							leads[j][i] = (mChannels[6][i] * CALIBRATED_RESOLUTION_MVOLT) - ((electrodeI + electrodeII) / 3d);
							break;
						case 11:
							leads[j][i] = (mChannels[7][i] * CALIBRATED_RESOLUTION_MVOLT) - ((electrodeI + electrodeII) / 3d);
							break;
					}
				}
			}

			// Step 1: average leads
			var averages = new double[leads.Length];
			for (int i = 0; i < leads.Length; i++)
			{
				for (int j = 0; j < leads[i].Length; j++)
				{
					averages[i] += leads[i][j];
				}
				// If there are no samples, the length is zero and the average becomes NaN; the
				// loop below then touches no elements.
				averages[i] /= leads[i].Length;
			}

			// Step 2: Remove baseline (average values)
			for (int i = 0; i < leads.Length; i++)
			{
				for (int j = 0; j < leads[i].Length; j++)
				{
					// Subtracting the mean of each lead removes its DC offset, so every lead
					// averages to zero.
					leads[i][j] = leads[i][j] - averages[i];
				}
			}

			// Return 12-Lead Values
			return leads;
		}

		/// <summary>
		/// Return the minimum number of samples among the 8 channels
		/// </summary>
		/// <returns></returns>
		private int GetMinCount()
		{
			Logger.Info("Enter");
			// Throws if mChannels has not been filled by ParseDataInternal first.
			var minCount = Math.Min(mChannels[0].Count, mChannels[1].Count);
			minCount = Math.Min(minCount, mChannels[2].Count);
			minCount = Math.Min(minCount, mChannels[3].Count);
			minCount = Math.Min(minCount, mChannels[4].Count);
			minCount = Math.Min(minCount, mChannels[5].Count);
			minCount = Math.Min(minCount, mChannels[6].Count);
			minCount = Math.Min(minCount, mChannels[7].Count);
			Logger.Debug("Min count: {0}", minCount);

			return minCount;
		}

		protected override void Clear()
		{
			Logger.Info("Enter");
			CloseConnection();
		}
		#endregion

		#region Base class methods

		/// <summary>
		/// Denying the permission, or a cancelled request that returns an empty array, closes the
		/// activity because scanning cannot run.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			Logger.Info("Enter");
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			if (requestCode == REQUEST_LOCATION_PERMISSION)
			{
				// If request is cancelled, the result arrays are empty.
				if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
				{
					// Permission was granted: start scanning
					ScanBluetoothDevices(true);
				}
				else
				{
					// Permission denied: the function can't be used
					UIHelper.ShowToast(this, GetString(Resource.String.position_permission_necessary), ToastLength.Short);
					this.Finish();
				}
			}
		}

		#endregion
	}
}
