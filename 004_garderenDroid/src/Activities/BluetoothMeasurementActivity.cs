/*
 * Runs one Bluetooth Low Energy measurement for the current measurement category. It checks for
 * BLE support, an enabled adapter, location permission and location services, then scans and
 * queues every named device it finds. Queued devices are tried one at a time: connect over GATT,
 * discover services, look up the category's service and characteristic, and turn on notifications
 * or indications. Each changed characteristic goes to a category-specific parser, which calls back
 * with display text, progress and the final values; these are then shown and can be saved. mState
 * decides what scan results and disconnects do, mDeviceQueue with mDeviceQueueProcessing keeps
 * connection attempts to one at a time, and a wake lock is held from OnResume to OnPause.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Bindings.CrashlyticsKit;
using garderen.Domain;
using garderen.Droid.Adapters;
using garderen.Droid.Bluetooth;
using garderen.Droid.Helpers;
using garderen.Droid.Interfaces;
using garderen.Helpers;
using static Android.Bluetooth.BluetoothGattCharacteristic;
using static Android.Bluetooth.BluetoothGattDescriptor;

namespace garderen.Droid.Activities
{
    /// <summary>
    /// Listing ScreenSize and Orientation in ConfigurationChanges means a rotation does not
    /// recreate the activity, so the open GATT client, the device queue and the parser survive it.
    /// </summary>
    [Android.App.Activity(Label = "BluetoothMeasurementActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class BluetoothMeasurementActivity : BaseMeasurementActivity, IBluetoothGattReceiver, IBluetoothScanCallback, BluetoothAdapter.ILeScanCallback, IBluetoothParserCallback
    {
        /// <summary>
        /// Screen looks applied by SetLayout. The first three show the Bluetooth panel with
        /// different backgrounds and progress text, and Measuring shows the measurement panel.
        /// </summary>
        protected enum Layouts { WaitingBluetooth, ScanningDevices, ConnectingDevice, Measuring }
        /// <summary>
        /// ScanningDevices lets OnLeScan queue devices. DeviceConnected is set by InitNotifications
        /// once the characteristic and its descriptor exist, and MeasurementCompleted is set by
        /// ShowMeasurement. OnGattDisconnected and OnLeScan branch on this value.
        /// </summary>
        protected enum States { ScanningDevices, DeviceConnected, MeasurementCompleted }

        protected const bool STORE_LATEST_DEVICE = false;
        protected const string POWER_MANAGEMENT_LOCK = "BluetoothMeasurementActivity_PowerManagementLock";
        /// <summary>
        /// Request codes tell OnActivityResult and OnRequestPermissionsResult which request
        /// answered. REQUEST_ACCESS_COARSE_LOCATION serves both the permission request and an
        /// OnActivityResult branch.
        /// </summary>
        protected const int REQUEST_ENABLE_BT = 2;
        protected const int REQUEST_ACCESS_COARSE_LOCATION = 3;
        protected const int REQUEST_ENABLE_LOCATION_SERVICE = 4;
        protected const bool LOG_DISCOVERED_SERVICES = true;
        protected const int RETRY_MAX_COUNT = 5;

        /// <summary>
        /// Filled only by OnBluetoothParserFinished, keyed by measurement type, and read by
        /// GetMeasurementValues.
        /// </summary>
        protected Dictionary<Domain.MeasurementType, decimal> mValues;

        protected RelativeLayout mLayout;
        protected Button mSaveButton;

        protected RelativeLayout mLayoutBluetooth;
        protected ImageView mIconBig;
        protected TextView mMeasurementCategoryBluetoothTextView;
        protected ProgressBar mProgressBluetooth;
        protected TextView mTextViewProgress;

        protected RelativeLayout mLayoutMeasurement;
        protected ImageView mIconSmall;
        protected TextView mMeasurementCategoryTextView;
        protected TextView mMeasurementDateTextView;
        protected ProgressBar mProgressMeasurement;
        protected TextView mValueTextView1;
        protected TextView mValueTextView2;

        protected Android.Support.V7.Widget.RecyclerView mRecyclerView;
        protected MeasurementValueAdapter mAdapter;

        protected BluetoothAdapter mBluetoothAdapter;
        protected BluetoothGatt mBluetoothGatt;
        protected BluetoothGattCallback mGattCallback;
        protected BluetoothScanCallback mScanCallback;

        protected BluetoothGattCharacteristic mCharacteristic;
        protected BluetoothGattDescriptor mDescriptor;

        /// <summary>
        /// True while a device taken from the queue is being tried. OnLeScan starts
        /// ProcessDeviceQueue only when this is false, so devices found during an attempt wait in
        /// the queue. volatile makes a write on one thread visible to reads on others.
        /// </summary>
        protected volatile bool mDeviceQueueProcessing;
        /// <summary>
        /// Every scan result with a non-empty name is enqueued with no check for duplicates, so the
        /// same device can sit in the queue more than once.
        /// </summary>
        protected ConcurrentQueue<BluetoothDevice> mDeviceQueue;

        protected BluetoothDevice mPreviousDevice;

        /// <summary>
        /// Reset to 0 whenever SetLayout switches to Measuring.
        /// </summary>
        protected int mProgress;

        protected States mState;
        /// <summary>
        /// Replaced with the current time on every characteristic change, so GetMeasurementDate
        /// reports when the last data arrived.
        /// </summary>
        protected DateTime mMeasurementDate = DateTime.Now;
        /// <summary>
        /// Created and acquired in each OnResume and released in OnPause.
        /// </summary>
        protected PowerManager.WakeLock mWakeLock;

        /// <summary>
        /// Created on the first characteristic change and kept afterwards, so one parser instance
        /// sees every notification of the session.
        /// </summary>
        protected BluetoothParser mBluetoothParser;

        /// <summary>
        /// Builds the views and starts in ScanningDevices. No Bluetooth work happens here; it
        /// begins in OnResume. Any exception goes to ManageError.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Logger.Info("Enter");
            Crashlytics.SetString("activity", "BluetoothMeasurementActivity");
            SetContentView(Resource.Layout.BluetoothMeasurementActivity);
            try
            {
                Initialize(GetString(Resource.String.start_measurement), HomeButtonStyles.Back);
                // Created before OnResume can start a scan, because OnLeScan enqueues into it.
                mDeviceQueue = new ConcurrentQueue<BluetoothDevice>();
                mLayout = FindViewById<RelativeLayout>(Resource.Id.startMeasurement_layout);

                mSaveButton = FindViewById<Button>(Resource.Id.startMeasurement_save);
                // Stays hidden until ShowMeasurement has values to save; a click calls DoSave.
                mSaveButton.Visibility = ViewStates.Gone;
                mSaveButton.Click += (sender, e) => DoSave();

                mState = States.ScanningDevices;
                InitBluetoothLayout();
                InitMeasurementLayout();
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Every resume takes a new wake lock and reruns the whole chain from CheckBluetooth, so
        /// coming back to the activity starts the scan again.
        /// </summary>
        protected override void OnResume()
        {
            Logger.Info("Enter");
            Crashlytics.SetString("activity", "BluetoothMeasurementActivity");
            base.OnResume();
            try
            {
                PowerManager powerManager = (PowerManager)GetSystemService(PowerService);
                // The Full flag keeps the screen on at full brightness while the measurement runs.
                mWakeLock = powerManager.NewWakeLock(WakeLockFlags.Full, POWER_MANAGEMENT_LOCK);
                mWakeLock.Acquire();

                CheckBluetooth();
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Releases the lock acquired in OnResume; the two calls must stay paired.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            try
            {
                mWakeLock.Release();
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Stops scanning and closes the GATT client whenever the activity is no longer visible;
        /// the next OnResume starts over from CheckBluetooth.
        /// </summary>
        protected override void OnStop()
        {
            Logger.Info("Enter");
            base.OnStop();
            try
            {
                ReleaseBluetooth();
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Shows the Bluetooth panel with the category name, a white-tinted spinner and the large
        /// white category icon.
        /// </summary>
        protected void InitBluetoothLayout()
        {
            try
            {
                mLayoutBluetooth = FindViewById<RelativeLayout>(Resource.Id.startMeasurement_layout_bluetooth);
                mLayoutBluetooth.Visibility = ViewStates.Visible;

                mMeasurementCategoryBluetoothTextView = FindViewById<TextView>(Resource.Id.startMeasurement_measurementCategory_bluetooth);
                mMeasurementCategoryBluetoothTextView.Text = mMeasurementCategory.TranslatedName;

                mProgressBluetooth = FindViewById<ProgressBar>(Resource.Id.startMeasurement_progress_bluetooth);
                // The spinner is tinted white with SrcIn so it stays visible on the red, orange
                // and green backgrounds that SetLayout applies.
                mProgressBluetooth.IndeterminateDrawable.SetColorFilter(UIHelper.GetColor(this, Resource.Color.colorWhite), Android.Graphics.PorterDuff.Mode.SrcIn);
                mTextViewProgress = FindViewById<TextView>(Resource.Id.startMeasurement_bluetooth_progress);

                mIconBig = FindViewById<ImageView>(Resource.Id.startMeasurement_icon_big);

                // The icon resource name is built from the category and size 192, then resolved to
                // a drawable id by name.
                string iconName = ResourceHelper.GetWhiteIconName(mMeasurementCategory, 192);
                mIconBig.SetImageResource(ResourceHelper.GetDrawableId(this, iconName));
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Prepares the measurement panel hidden, with zero progress, placeholder texts and the
        /// value list, ready for SetLayout(Measuring).
        /// </summary>
        protected void InitMeasurementLayout()
        {
            try
            {
                mLayoutMeasurement = FindViewById<RelativeLayout>(Resource.Id.startMeasurement_layout_measurement);
                mLayoutMeasurement.Visibility = ViewStates.Gone;

                mProgressMeasurement = FindViewById<ProgressBar>(Resource.Id.startMeasurement_progress_measurement);
                mProgressMeasurement.Progress = 0;

                mMeasurementCategoryTextView = FindViewById<TextView>(Resource.Id.startMeasurement_measurementCategory);
                mMeasurementCategoryTextView.Text = mMeasurementCategory.TranslatedName;

                mMeasurementDateTextView = FindViewById<TextView>(Resource.Id.startMeasurement_date);
                // A placeholder on two lines, day/month/year, then hours and minutes with an AM/PM
                // designator. ShowMeasurement replaces it with the measurement's own date.
                mMeasurementDateTextView.Text = DateTime.Now.ToString("dd/MM/yyyy\nHH:mm tt");

                mValueTextView1 = FindViewById<TextView>(Resource.Id.startMeasurement_value_1);
                // String resources are looked up by a name built from the lowercased category
                // code, so code "TEMP" reads "bluetooth_temp_text_1". Each category needs both a
                // _text_1 and a _text_2 string.
                mValueTextView1.Text = ResourceHelper.GetStringByName(this, "bluetooth_" + mMeasurementCategory.Code.ToLower() + "_text_1");
                SetTextAppearance(mValueTextView1, Android.Resource.Style.TextAppearanceSmall);

                mValueTextView2 = FindViewById<TextView>(Resource.Id.startMeasurement_value_2);
                mValueTextView2.Text = ResourceHelper.GetStringByName(this, "bluetooth_" + mMeasurementCategory.Code.ToLower() + "_text_2");
                SetTextAppearance(mValueTextView2, Android.Resource.Style.TextAppearanceSmall);

                mIconSmall = FindViewById<ImageView>(Resource.Id.startMeasurement_icon_small);

                string iconName = ResourceHelper.GetBlackIconName(mMeasurementCategory, 48);
                mIconSmall.SetImageResource(ResourceHelper.GetDrawableId(this, iconName));

                // The adapter is created once and reused if this method runs again.
                if (mAdapter == null)
                {
                    mAdapter = new MeasurementValueAdapter(this);
                }

                mRecyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.startMeasurement_recyclerView);
                // The list is bound only when the layout contains the RecyclerView.
                if (mRecyclerView != null)
                {
                    mRecyclerView.SetAdapter(mAdapter);
                    mRecyclerView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(this));
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Entry point of the connection chain. Without BLE the activity shows a toast and
        /// finishes. With a missing or disabled adapter it asks the system to enable Bluetooth and
        /// continues in OnActivityResult. Otherwise it starts scanning.
        /// </summary>
        protected void CheckBluetooth()
        {
            Logger.Info("Enter");
            SetLayout(Layouts.WaitingBluetooth);
            try
            {
                if (!PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe))
                {
                    ShowToast(GetString(Resource.String.ble_not_supported));
                    Logger.Warn(GetString(Resource.String.ble_not_supported));
                    Finish();
                }
                else
                {
                    Logger.Info(GetString(Resource.String.ble_supported));
                    BluetoothManager bluetoothManager = (BluetoothManager)GetSystemService(BluetoothService);
                    mBluetoothAdapter = bluetoothManager.Adapter;
                    if (mBluetoothAdapter == null || !mBluetoothAdapter.IsEnabled)
                    {
                        Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                        StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
                    }
                    else
                    {
                        ScanBluetoothDevices(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// A granted Bluetooth or location request continues with CheckLocationService, and a
        /// refused one finishes the activity. Returning from location settings goes straight to
        /// scanning.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            Logger.Info("Enter");
            try
            {
                if (requestCode == REQUEST_ENABLE_BT || requestCode == REQUEST_ACCESS_COARSE_LOCATION)
                {
                    if (resultCode == Android.App.Result.Ok)
                    {
                        CheckLocationService();
                    }
                    else
                    {
                        Finish();
                    }
                }
                else if (requestCode == REQUEST_ENABLE_LOCATION_SERVICE)
                {
                    // The result code is not checked, so the scan starts whatever the user did in
                    // the settings screen.
                    DoScanBluetoothDevices();
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Stops any scan, then disconnects and closes the GATT client. Clearing the field makes
        /// Connect and OnGattConnected see that no client is open.
        /// </summary>
        protected void ReleaseBluetooth()
        {
            Logger.Info("Enter");
            try
            {
                StopScanBluetoothDevices();
                if (mBluetoothGatt != null)
                {
                    mBluetoothGatt.Disconnect();
                    mBluetoothGatt.Close();
                    mBluetoothGatt = null;
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Single switch that CheckBluetooth, OnLeScan and OnGattDisconnected use to start or stop
        /// scanning.
        /// </summary>
        private void ScanBluetoothDevices(bool enable)
        {
            Logger.Info("Enable: {0}", enable);
            if (enable)
            {
                StartScanBluetoothDevices();
            }
            else
            {
                StopScanBluetoothDevices();
            }
        }

        /// <summary>
        /// Location counts as on when the GPS or network provider is enabled. If it is on, scanning
        /// starts at once. Otherwise a dialog either opens location settings, which continues in
        /// OnActivityResult, or finishes the activity on Cancel.
        /// </summary>
        private void CheckLocationService()
        {
            Logger.Info("Enter");
            LocationManager locationManager = GetSystemService(LocationService) as LocationManager;
            // Passing true makes GetProviders return only providers that are currently enabled.
            IList<string> acceptableLocationProviders = locationManager.GetProviders(true);
            bool locationServiceEnabled = acceptableLocationProviders.Contains(LocationManager.GpsProvider) || acceptableLocationProviders.Contains(LocationManager.NetworkProvider);
            if (locationServiceEnabled)
            {
                DoScanBluetoothDevices();
            }
            else
            {
                UIHelper.ShowQuestion(this, GetString(Resource.String.enable_location_service), GetString(Resource.String.attention), (sender, e) =>
                {
                    Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                    StartActivityForResult(intent, REQUEST_ENABLE_LOCATION_SERVICE);
                }, (sender, e) =>
                {
                    Finish();
                }, GetString(Resource.String.settings), GetString(Resource.String.cancel));
            }
        }

        /// <summary>
        /// Resets the queue flag and state so the first result found starts processing. On Lollipop
        /// and later the scan itself starts later, in DoScanBluetoothDevices, once permission and
        /// location checks pass. Older versions use the legacy StartLeScan with this activity as
        /// callback, and a false result ends in ScanFailed.
        /// </summary>
        private void StartScanBluetoothDevices()
        {
            Logger.Info("Enter");
            try
            {
                mDeviceQueueProcessing = false;
                mState = States.ScanningDevices;
                SetLayout(Layouts.ScanningDevices);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    Logger.Info("Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop");
                    if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
                    {
                        Logger.Info("Access coarse location permission already granted");
                        CheckLocationService();
                    }
                    else
                    {
                        Logger.Info("Requesting access coarse location permission");
                        // The answer arrives in OnRequestPermissionsResult with this request code.
                        RequestPermissions(new string[] { Android.Manifest.Permission.AccessCoarseLocation }, REQUEST_ACCESS_COARSE_LOCATION);
                    }
                }
                else
                {
                    Logger.Info("Build.VERSION.SdkInt < BuildVersionCodes.Lollipop");
                    bool result = mBluetoothAdapter.StartLeScan(this);
                    Logger.Info("StartLeScan result: {0}", result);
                    if (!result)
                    {
                        ScanFailed();
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// On Lollipop and later it acts only if a scan callback was ever created; it sets the
        /// callback's Enabled to false and stops the scanner. Older versions stop the legacy scan.
        /// </summary>
        private void StopScanBluetoothDevices()
        {
            Logger.Info("Enter");
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    Logger.Info("Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop");
                    if (mScanCallback != null)
                    {
                        mScanCallback.Enabled = false;
                        mBluetoothAdapter.BluetoothLeScanner.StopScan(mScanCallback);
                        Logger.Info("BluetoothScanCallback disabled");
                    }
                }
                else
                {
                    Logger.Info("Build.VERSION.SdkInt < BuildVersionCodes.Lollipop");
                    mBluetoothAdapter.StopLeScan(this);
                    Logger.Info("mBluetoothAdapter StopLeScan");
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// The scan callback is created once and re-enabled on later scans, so the same object is
        /// always handed to StartScan and StopScan.
        /// </summary>
        private void DoScanBluetoothDevices()
        {
            Logger.Info("Enter");
            try
            {
                if (mScanCallback == null)
                {
                    Logger.Debug("Creating BluetoothScanCallback");
                    mScanCallback = new BluetoothScanCallback(this);
                }
                else
                {
                    Logger.Debug("Enabling BluetoothScanCallback");
                    mScanCallback.Enabled = true;
                }
                Logger.Info("BluetoothLeScanner start scan");
                mBluetoothAdapter.BluetoothLeScanner.StartScan(mScanCallback);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// If any result is Denied the method returns and no scan is started. A grant for the
        /// location request continues with CheckLocationService.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Logger.Info("Enter");
            try
            {
                foreach (Permission result in grantResults)
                {
                    if (result == Permission.Denied)
                    {
                        Logger.Warn("Permission denied");
                        return;
                    }
                }

                if (requestCode == REQUEST_ACCESS_COARSE_LOCATION)
                {
                    Logger.Info("Access coarse location granted");
                    CheckLocationService();
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Failure of the legacy StartLeScan: shows a toast and finishes the activity.
        /// </summary>
        public void ScanFailed()
        {
            try
            {
                ShowToast(GetString(Resource.String.ble_scan_failed));
                Logger.Warn(GetString(Resource.String.ble_scan_failed));
                Finish();
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// ApplicationRegistrationFailed disables the adapter and reruns CheckBluetooth, which asks
        /// the user to enable Bluetooth when the adapter reports it disabled. AlreadyStarted is
        /// ignored because a scan is still running. Any other code shows the code in a toast and
        /// finishes.
        /// </summary>
        public void ScanFailed(ScanFailure errorCode)
        {
            Logger.Warn("{0} with error code: {1}", GetString(Resource.String.ble_scan_failed), errorCode);
            try
            {
                if (errorCode == ScanFailure.ApplicationRegistrationFailed)
                {
                    if (mBluetoothAdapter != null)
                    {
                        mBluetoothAdapter.Disable();
                        CheckBluetooth();
                    }
                }
                else if (errorCode != ScanFailure.AlreadyStarted)
                {
                    ShowToast(string.Format("{0} with error code: {1}", GetString(Resource.String.ble_scan_failed), errorCode));
                    Finish();
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Receives scan results; the default parameters allow a call with the device alone.
        /// Results are queued only in ScanningDevices. A result arriving in any later state stops
        /// the scan, so scanning continues during connection attempts and ends with the first
        /// result after a device is connected.
        /// </summary>
        public void OnLeScan(BluetoothDevice device, int rssi = 0, byte[] scanRecord = null)
        {
            Logger.Info("Enter");
            try
            {
                if (mState == States.ScanningDevices)
                {
                    // Devices without a name are skipped.
                    if (device != null && !string.IsNullOrEmpty(device.Name))
                    {
                        Logger.Debug("Enqueuing device {0}", device.Name);

                        mDeviceQueue.Enqueue(device);
                        if (!mDeviceQueueProcessing)
                        {
                            ProcessDeviceQueue();
                        }
                        else
                        {
                            Logger.Debug("Queue already processing");
                        }
                    }
                }
                else
                {
                    ScanBluetoothDevices(false);
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Takes the next queued device and connects to it. It is called from OnLeScan, from
        /// OnGattDisconnected while still scanning, and when a device lacks the service. An empty
        /// queue clears the flag so the next scan result restarts processing.
        /// </summary>
        protected void ProcessDeviceQueue()
        {
            Logger.Info("Enter");
            SetLayout(Layouts.ScanningDevices);
            try
            {
                BluetoothDevice device;
                if (mDeviceQueue.TryDequeue(out device))
                {
                    mDeviceQueueProcessing = true;
                    Connect(device);
                }
                else
                {
                    mDeviceQueueProcessing = false;
                    Logger.Debug("Queue is empty");
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Each attempt gets a fresh GATT callback that has this activity as its receiver.
        /// Connection, discovery and data events come back through it.
        /// </summary>
        public void Connect(BluetoothDevice device)
        {
            Logger.Info("Enter - Device name: {0}", device.Name);
            try
            {
                mGattCallback = new BluetoothCallback(this);
                // The client of the device tried before is closed, so its connection is released.
                if (mBluetoothGatt != null)
                {
                    mBluetoothGatt.Close();
                }
                // Replaces the "searching" text that ProcessDeviceQueue just set when the device
                // matches mPreviousDevice.
                if (device == mPreviousDevice)
                {
                    mTextViewProgress.Text = GetString(Resource.String.ble_connecting_previous_device);
                }
                // autoConnect is false, so this is a direct connection attempt to the device.
                mBluetoothGatt = device.ConnectGatt(this, false, mGattCallback);
                Logger.Info("BluetoothGatt connected: {0}", mBluetoothGatt);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Switches to the green connecting screen and starts service discovery, whose result
        /// arrives in OnServicesDiscovered.
        /// </summary>
        public void OnGattConnected()
        {
            Logger.Info("Enter");
            try
            {
                if (mBluetoothGatt != null)
                {
                    SetLayout(Layouts.ConnectingDevice);
                    mBluetoothGatt.DiscoverServices();
                }
                else
                {
                    Logger.Warn("mBluetoothGatt is null!");
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// While still scanning, a disconnect means the current device failed, so the next queued
        /// one is tried. After notifications were set up it restarts scanning. After
        /// MeasurementCompleted nothing happens, so the result stays on screen.
        /// </summary>
        public void OnGattDisconnected()
        {
            Logger.Info("Enter");
            switch (mState)
            {
                case States.ScanningDevices:
                    ProcessDeviceQueue();
                    break;
                case States.DeviceConnected:
                    ScanBluetoothDevices(true);
                    break;
            }
        }

        /// <summary>
        /// Looks up the category's service on the connected device. A device without it is
        /// abandoned for the next queued device.
        /// </summary>
        public void OnServicesDiscovered()
        {
            Logger.Info("Enter");
            try
            {
                LogGattServices();

                string serviceUuid = BluetoothHelper.BluetoothServiceByMeasurementCategory(mMeasurementCategory.Code);
                BluetoothGattService service = mBluetoothGatt.GetService(Java.Util.UUID.FromString(serviceUuid));
                // Java's UUID.ToString gives lowercase canonical text, so the helper's string must
                // use that form or the check fails and the device is skipped.
                if (service != null && service.Uuid.ToString().Equals(serviceUuid))
                {
                    Logger.Info("Service found");
                    InitNotifications(service);
                }
                else
                {
                    Logger.Info("Service not found");
                    ProcessDeviceQueue();
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Writes the discovered service, characteristic and descriptor tree to the debug log.
        /// </summary>
        protected void LogGattServices()
        {
            Logger.Debug("Enter");
            try
            {
                foreach (BluetoothGattService gattService in mBluetoothGatt.Services)
                {
                    Logger.Debug("SERVICE: {0}", gattService.Uuid.ToString());
                    foreach (BluetoothGattCharacteristic characteristic in gattService.Characteristics)
                    {
                        Logger.Debug(">>> CHARACTERISTIC: {0}", characteristic.Uuid.ToString());
                        foreach (BluetoothGattDescriptor descriptor in characteristic.Descriptors)
                        {
                            Logger.Debug(">>>>>> DESCRIPTOR: {0}", descriptor.Uuid.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// A missing characteristic or descriptor ends the activity with a toast. Only when both
        /// exist does the state become DeviceConnected. From then on a disconnect restarts scanning
        /// instead of using the queue, and further scan results stop the scan.
        /// </summary>
        public void InitNotifications(BluetoothGattService service)
        {
            Logger.Info("Enter");
            try
            {
                string characteristicUuid = BluetoothHelper.BluetoothCharacteristicByMeasurementCategory(mMeasurementCategory.Code);
                mCharacteristic = service.GetCharacteristic(Java.Util.UUID.FromString(characteristicUuid));
                if (mCharacteristic == null)
                {
                    Logger.Warn(GetString(Resource.String.ble_characteristic_not_found));
                    ShowToast(GetString(Resource.String.ble_characteristic_not_found));
                    Finish();
                    return;
                }

                // The Bluetooth-standard client characteristic configuration descriptor, where the
                // enable and disable values are written.
                mDescriptor = mCharacteristic.GetDescriptor(Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                if (mDescriptor == null)
                {
                    Logger.Warn(GetString(Resource.String.ble_descriptor_not_found));
                    ShowToast(GetString(Resource.String.ble_descriptor_not_found));
                    Finish();
                    return;
                }

                mState = States.DeviceConnected;
                EnableNotifications(true);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Enabling also switches to the Measuring screen. SetCharacteristicNotification only
        /// changes local delivery; the device starts or stops sending once the descriptor is
        /// written.
        /// </summary>
        protected void EnableNotifications(bool enable)
        {
            Logger.Info("Enter");
            try
            {
                if (enable)
                {
                    SetLayout(Layouts.Measuring);
                }
                if (mBluetoothGatt != null)
                {
                    bool result = mBluetoothGatt.SetCharacteristicNotification(mCharacteristic, enable);
                    Logger.Debug("SetCharacteristicNotification result: {0}", result);

                    // Indicate is checked first, so a characteristic offering both indications and
                    // notifications is set to indications. Disabling writes
                    // DisableNotificationValue in either case. With neither flag the descriptor
                    // keeps its value but is still written.
                    if (mCharacteristic.Properties.HasFlag(GattProperty.Indicate))
                    {
                        IList<byte> value = enable ? EnableIndicationValue : DisableNotificationValue;
                        result = mDescriptor.SetValue(value.ToArray());
                    }
                    else if (mCharacteristic.Properties.HasFlag(GattProperty.Notify))
                    {
                        IList<byte> value = enable ? EnableNotificationValue : DisableNotificationValue;
                        result = mDescriptor.SetValue(value.ToArray());
                    }
                    Logger.Debug("Descriptor.SetValue result: {0}", result);

                    result = mBluetoothGatt.WriteDescriptor(mDescriptor);
                    Logger.Debug("gatt.WriteDescriptor result: {0}", result);
                }
                else
                {
                    Logger.Debug("mBluetoothGatt is null!");
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Called for each notification or indication. The date is taken before parsing, so the
        /// stored measurement date is that of the last data received.
        /// </summary>
        public void OnCharacteristicChanged(BluetoothGattCharacteristic characteristic)
        {
            Logger.Info("Enter");
            try
            {
                mMeasurementDate = DateTime.Now;
                ReadCharacteristic(characteristic);

            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// The parser is chosen by category code on the first call only and reused afterwards. It
        /// reports back through OnBluetoothParserShowValues, OnBluetoothParserProgress and
        /// OnBluetoothParserFinished.
        /// </summary>
        protected void ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            try
            {
                switch (mMeasurementCategory.Code)
                {
                    case "TEMP":
                        if (mBluetoothParser == null)
                            mBluetoothParser = new TemperatureParser(this, this);
                        break;
                    case "SPO2":
                        if (mBluetoothParser == null)
                            mBluetoothParser = new SpO2Parser(this, this);
                        break;
                    case "BLPR":
                        if (mBluetoothParser == null)
                            mBluetoothParser = new BloodPressureParser(this, this);
                        break;
                    case "WGHT":
                        if (mBluetoothParser == null)
                            mBluetoothParser = new WeightParser(this, this);
                        break;
                    case "GLCS":
                        if (mBluetoothParser == null)
                            mBluetoothParser = new GlucoseCholesterolParser(this, this);
                        break;
                }
                mBluetoothParser.Parse(characteristic);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Each phase has its own background: red while waiting for Bluetooth, orange while
        /// scanning, green while connecting, white while measuring. Measuring also resets both
        /// progress values to 0.
        /// </summary>
        protected void SetLayout(Layouts layout)
        {
            try
            {
                switch (layout)
                {
                    case Layouts.WaitingBluetooth:
                        mLayout.SetBackgroundResource(Resource.Color.colorRed);
                        mLayoutBluetooth.Visibility = ViewStates.Visible;
                        mLayoutMeasurement.Visibility = ViewStates.Gone;
                        mTextViewProgress.Text = GetString(Resource.String.ble_waiting_bluetooth);
                        break;
                    case Layouts.ScanningDevices:
                        mLayout.SetBackgroundResource(Resource.Color.colorOrange);
                        mLayoutBluetooth.Visibility = ViewStates.Visible;
                        mLayoutMeasurement.Visibility = ViewStates.Gone;
                        mTextViewProgress.Text = GetString(Resource.String.ble_searching_device);
                        break;
                    case Layouts.ConnectingDevice:
                        mLayout.SetBackgroundResource(Resource.Color.colorGreen);
                        mLayoutBluetooth.Visibility = ViewStates.Visible;
                        mLayoutMeasurement.Visibility = ViewStates.Gone;
                        mTextViewProgress.Text = GetString(Resource.String.ble_connecting_device);
                        break;
                    case Layouts.Measuring:
                        mProgress = 0;
                        mProgressMeasurement.Progress = 0;
                        mLayout.SetBackgroundResource(Resource.Color.colorWhite);
                        mLayoutBluetooth.Visibility = ViewStates.Gone;
                        mLayoutMeasurement.Visibility = ViewStates.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Builds one value per measurement type in mMeasurementTypes order, leaving out calculated
        /// types and any type the parser did not report. If an exception occurs, the values
        /// gathered so far are returned.
        /// </summary>
        protected override List<Domain.MeasurementValue> GetMeasurementValues()
        {
            List<Domain.MeasurementValue> measurementValues = new List<Domain.MeasurementValue>();
            try
            {
                foreach (Domain.MeasurementType measurementType in mMeasurementTypes)
                {
                    if (!measurementType.IsCalculated() && mValues.ContainsKey(measurementType))
                    {
                        decimal value = mValues[measurementType];
                        Domain.MeasurementValue measurementValue = new Domain.MeasurementValue();
                        measurementValue.MeasurementType = measurementType;
                        measurementValue.Value = value;
                        measurementValues.Add(measurementValue);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
            return measurementValues;
        }

        /// <summary>
        /// The time of the last characteristic change, or the activity's creation time if none
        /// arrived.
        /// </summary>
        protected override DateTime GetMeasurementDate()
        {
            return mMeasurementDate;
        }

        /// <summary>
        /// Setting MeasurementCompleted first makes a later disconnect leave the screen as it is.
        /// The date and values of the Measurement returned by GetMeasurement then fill the view,
        /// and the save button appears.
        /// </summary>
        protected void ShowMeasurement()
        {
            try
            {
                mState = States.MeasurementCompleted;
                Measurement measurement = GetMeasurement();
                mMeasurementDateTextView.Text = measurement.Date.ToString("dd/MM/yyyy\nHH:mm tt");
                mAdapter.MeasurementValues = measurement.MeasurementValues;
                mAdapter.NotifyDataSetChanged();
                mSaveButton.Visibility = ViewStates.Visible;
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Wraps UIHelper.SetTextAppearance so that a failure goes to ManageError.
        /// </summary>
        protected void SetTextAppearance(TextView textView, int resId)
        {
            try
            {
                UIHelper.SetTextAppearance(this, textView, resId);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// A null or empty string leaves that line's text and style as they were. Non-empty strings
        /// are rendered as HTML into a spannable buffer.
        /// </summary>
        public void OnBluetoothParserShowValues(string value1, int styleResId1, string value2, int styleResId2)
        {
            Logger.Info("Enter");
            if (!string.IsNullOrEmpty(value1))
            {
                mValueTextView1.SetText(UIHelper.FromHtml(value1), TextView.BufferType.Spannable);
                SetTextAppearance(mValueTextView1, styleResId1);
            }
            if (!string.IsNullOrEmpty(value2))
            {
                mValueTextView2.SetText(UIHelper.FromHtml(value2), TextView.BufferType.Spannable);
                SetTextAppearance(mValueTextView2, styleResId2);
            }
        }

        /// <summary>
        /// With the default startFrom of -1 the bar animates from where it stands to progress over
        /// duration. Any other value first sets the bar directly to progress.
        /// </summary>
        public void OnBluetoothParserProgress(int progress, int duration = 1000, int startFrom = -1)
        {
            if (startFrom > -1)
            {
                mProgressMeasurement.Progress = progress;
            }
            UIHelper.AnimateProgress(mProgressMeasurement, progress, duration);
        }

        /// <summary>
        /// Called by the parser with its final values. When asked, it first writes the disable
        /// value to the descriptor so the device stops sending. It then stores the values for
        /// GetMeasurementValues and shows the result.
        /// </summary>
        public void OnBluetoothParserFinished(Dictionary<MeasurementType, decimal> values, bool disableNotifications = false)
        {
            Logger.Info("Enter - Disable notifications: {0}", disableNotifications);
            if (disableNotifications)
            {
                EnableNotifications(false);
            }
            mValues = values;
            ShowMeasurement();
        }
    }
}
