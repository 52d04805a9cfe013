/*
 * Reads blood pressure holter data from a USB serial device through COMSerialHelper and
 * AbpmBorsamProtocolHelper, as a base for concrete activities. CheckUsb confirms USB host support
 * and then calls SearchUsbDevice, which opens the connection, waits for a permission event and,
 * when mDeviceAuthorized is still unset, checks the device id. DownloadAsync then reads the
 * patient id stored on the device and compares it with the logged-in user. It fetches the time
 * range, the record count and the blood pressure records in batches, uploads them and resets the
 * device's custom data. Every exchange goes through ExecuteCommandAsync, which throws on an
 * incomplete packet or, when asked, on a bad response code.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using garderen.Domain;
using garderen.Helpers;
using garderen.Droid.Helpers;
using garderen.Droid.Utility;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Activities
{
	[Activity(Label = "AbpmBorsamBaseActivity")]
	public abstract class AbpmBorsamBaseActivity : AbpmBaseActivity		
	{
		/// <summary>
		/// Number of records requested per GET_BP_DATA_USB command; the last batch shrinks to
		/// whatever remains.
		/// </summary>
		private const int DOWNLOAD_HOLTER_DATA_STEP = 8;
		protected COMSerialHelper mComSerialHelper;		
		/// <summary>
		/// Set by the PermissionGranted handler; SearchUsbDevice polls it.
		/// </summary>
		protected bool mDeviceReady = false;
		/// <summary>
		/// Null until CheckDeviceIdAsync has run, then true or false, so the id check runs only on
		/// the first successful search of this instance.
		/// </summary>
		protected bool? mDeviceAuthorized = null;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// The helper is created only here, so every device method depends on OnCreate having
			// run.
			mComSerialHelper = new COMSerialHelper(this, 4292, 60000);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// CloseConnection also sets mComSerialHelper to null, so no device call can follow.
			CloseConnection();
		}


		/// <summary>
		/// Finishes the activity without throwing when USB host is missing; otherwise it throws
		/// DeviceNotAuthorized only when the id check ran and returned false.
		/// </summary>
		protected async Task CheckUsb()
		{
			Logger.Info("Enter");
			if (!PackageManager.HasSystemFeature("android.hardware.usb.host"))
			{
				ShowToast(GetString(Resource.String.usb_not_supported));
				Logger.Warn(GetString(Resource.String.usb_not_supported));
				Finish();
			}
			else
			{
				Logger.Info(GetString(Resource.String.usb_supported));
				await SearchUsbDevice();
				if (mDeviceAuthorized.HasValue && !mDeviceAuthorized.Value)
					throw new AbpmException(AbpmException.Type.DeviceNotAuthorized);
			}
		}

		protected async Task SearchUsbDevice()
		{
			Logger.Info("Enter");

			AbpmException permissionException = null;

			// The handlers capture this call's local permissionException, which the wait loop
			// below watches together with mDeviceReady.
			mComSerialHelper.PermissionGranted += (sender, e) =>
			{
				mDeviceReady = true;
			};

			mComSerialHelper.PermissionDenied += (sender, e) =>
			{
				UIHelper.ShowToast(this, GetString(Resource.String.usb_permission_necessary));
				permissionException = new AbpmException(AbpmException.Type.DeviceNotAuthorized);
			};

			mComSerialHelper.PermissionError += (sender, e) =>
			{
				permissionException = new AbpmException(AbpmException.Type.Generic);
			};

			var result = await mComSerialHelper.OpenConnection();						
			// A false result means no device could be opened, reported as DeviceNotConnected.
			if (!result)
				throw new AbpmException(AbpmException.Type.DeviceNotConnected);

			// Waits, polling every 200 ms, until the PermissionGranted handler sets mDeviceReady or
			// a denial or an error is reported.
			await Task.Run(() =>
			{
				while (!mDeviceReady && permissionException == null)
					Thread.Sleep(200);
			});				
			// The loop ends without mDeviceReady only after a handler has set permissionException,
			// so the exception thrown here is never null.
			if (!mDeviceReady)
				throw permissionException;
			
			if (!mDeviceAuthorized.HasValue)
			{
				mDeviceAuthorized = await CheckDeviceIdAsync();
			}
		}		

		protected async Task DownloadAsync(bool checkPatient = true, TimeSpan? morningStartTime = null, Action<ProgressEventArgs> progressEventHandler = null)
		{			
			var patientId = await GetPatientIdFromDeviceAsync();
			Logger.Info("Device Patient ID: {0}", patientId);

			// An unreadable device id comes back as an empty string and so counts as a different
			// patient.
			if (checkPatient && !UserHelper.CurrentUser.Id.Equals(patientId))
			{
				Logger.Warn("Patient of device is different form logged patient!");

				// Only a logged-in doctor may save data of another patient, after confirming; on
				// that path the morning start time and progress handler are not passed on.
				if (UserHelper.CurrentDoctor == null)
					throw new AbpmException(AbpmException.Type.DifferentPatient);
				
				var result = await ShowSaveDifferentPatient(patientId);
				// Any answer other than Positive skips the download without an error.
				if (result == QuestionResult.Positive)
				{
					await DoDownloadAsync(patientId);
				}
			}
			else
			{
				await DoDownloadAsync(UserHelper.CurrentUser.Id, morningStartTime, progressEventHandler);
			}
		}

		private async Task DoDownloadAsync(string patientId, TimeSpan? morningStartTime = null, Action<ProgressEventArgs> progressEventHandler = null)
		{
			var values = await DownloadValuesAsync(progressEventHandler);
			values.MorningStartTime = morningStartTime;
			await UploadAsync(values, patientId);
			// The reset runs only after UploadAsync completes without throwing, so a failed upload
			// leaves the device data in place.
			var command = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_RESET_CUSTOM_DATA);
			await ExecuteCommandAsync(command, true, 500);
		}
			
		private async Task<AbpmHolterValue> DownloadValuesAsync(Action<ProgressEventArgs> progressEventHandler = null)
		{
			// Runs on a thread-pool task, so progressEventHandler is invoked off the UI thread.
			return await Task.Run(async () =>
			{
				var watch = Stopwatch.StartNew();
				var timeRange = await GetTimeRangeAsync();				
				var command = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_GET_RECORD_NUM);
				var data = await ExecuteCommandAsync(command, false, 500);
				var recordNumber = AbpmBorsamProtocolHelper.GetShortDataResponse(data);
				Logger.Info("Record number: {0}", recordNumber);
				var pressureDataList = new System.Collections.Generic.List<byte>();
				short cnt = DOWNLOAD_HOLTER_DATA_STEP;
				// With recordNumber 20, batches start at 0, 8 and 16 with counts 8, 8 and 4; after
				// the third, i is 20 and the loop ends.
				for (var i = 0; i < recordNumber;)
				{
					progressEventHandler?.Invoke(new ProgressEventArgs(i, recordNumber));
					var index = BytesHelper.ShortToHexBytes((short)i, BitConverter.IsLittleEndian);
					var counter = BytesHelper.ShortToHexBytes(cnt, BitConverter.IsLittleEndian);
					// The start index and count, each encoded from a short, are joined as the
					// command payload.
					command = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_GET_BP_DATA_USB, index.Concat(counter).ToArray());
					data = await ExecuteCommandAsync(command, false, 500);
					// Payloads are collected and decoded in one pass after the loop, so records
					// are parsed from the joined buffer.
					pressureDataList.AddRange(AbpmBorsamProtocolHelper.GetDataFromResponse(data, AbpmBorsamProtocolHelper.LENGHT_SN_CUR_CNT_BYTES));
					i += cnt;
					if (recordNumber - i < DOWNLOAD_HOLTER_DATA_STEP)
						cnt = (short)(recordNumber - i);
				}

				var measurements = AbpmBorsamProtocolHelper.GetPressureData(pressureDataList.ToArray());
				Logger.Debug("Elapsed time(ms): {0}", watch.ElapsedMilliseconds);
				// The device's day and night bounds are converted from local time to UTC.
				return new AbpmHolterValue
				{
					DayStartTime = timeRange.DayStartTime.LocalTimeToUtcTime(),
					DayEndTime = timeRange.DayEndTime.LocalTimeToUtcTime(),
					NightStartTime = timeRange.NightStartTime.LocalTimeToUtcTime(),
					NightEndTime = timeRange.NightEndTime.LocalTimeToUtcTime(),
					AbpmHolterMeasurements = measurements
				};
			});
		}
		
		protected async Task<HolterPatientData> GetPatientDataFromDeviceAsync()
		{
			Logger.Info("Enter");
			var command = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_GET_CUSTOM_DATA, new byte[] { 0x00, 0x00, 0xFF, 0xFF });
			var data = await ExecuteCommandAsync(command, false, 2000);
			// The custom data is read as UTF-8 text and parsed as JSON into HolterPatientData.
			var stringData = Encoding.UTF8.GetString(AbpmBorsamProtocolHelper.GetDataFromResponse(data, AbpmBorsamProtocolHelper.LENGHT_SN_CUR_CNT_BYTES));
			return stringData == null ? null : stringData.FromJson<HolterPatientData>();
		}

		protected async Task<string> GetPatientIdFromDeviceAsync()
		{
			try
			{
				var formData = await GetPatientDataFromDeviceAsync();
				// Any failure, including missing data that leaves formData null, is caught and
				// yields an empty string instead of an exception.
				return formData.Id;
			}
			catch (Exception)
			{
				return string.Empty;
			}			
		}

		protected async Task<byte[]> ExecuteCommandAsync(byte[] command, bool checkResponseCode = true, int timeout = 500)
		{
			var response = await mComSerialHelper.ExecuteCommandAsync(command, timeout);
			var ok = AbpmBorsamProtocolHelper.IsPacketComplete(response);
			// The response code is the second-to-last byte; it is read only when the packet is
			// complete.
			if (checkResponseCode && ok)
				ok &= AbpmBorsamProtocolHelper.IsResponseCodeOk(response[response.Length - 2]);
			
			if (!ok)
				throw new AbpmException(AbpmException.Type.InitializeError);

			return response;
		}

		private async Task<bool> CheckDeviceIdAsync()
		{
			Logger.Info("Enter");
			var command = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_GET_DEVICE_ID);
			var resp = await ExecuteCommandAsync(command, false, 1500);
			var data = AbpmBorsamProtocolHelper.GetDataFromResponse(resp);
			var str = BytesHelper.BytesToHexString(data);
			Logger.Debug("Device Id (HEX): {0}", str);
			// The device counts as authorized only when its hex id string matches this text
			// exactly, spaces included.
			var isValid = ("41 42 58 5F 41 42 50 4D 5F 01 08 2E".Equals(str));
			Logger.Info("Is valid: {0}", isValid);
			return isValid;
		}				

		protected async Task<HolterTimeRange> GetTimeRangeAsync()
		{
			Logger.Info("Enter");
			var command = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_GET_AUTO_PARA_1);
			var data = await ExecuteCommandAsync(command, false, 500);
			return AbpmBorsamProtocolHelper.GetTimeRangeFromResponse(data);
		}

		protected void CloseConnection()
		{
			mComSerialHelper.CloseConnection();
			mComSerialHelper = null;
		}
	}
}
