/*
 * Adds device handling for one ABPM recorder family on top of the shared upload logic: it
 * connects, reads the device's patient id, downloads the recording, uploads it and then resets the
 * device. The helper created in OnCreate holds the connection and is disconnected in OnDestroy, so
 * DownloadAsync works only between those two calls.
 */
using Android.App;
using Android.OS;
using Com.Lanvaren.Abpm;
using System.Threading.Tasks;
using System;
using garderen.Domain;
using garderen.Helpers;
using garderen.Network;
using garderen.Droid.Helpers;
using garderen.Droid.Utility;

namespace garderen.Droid.Activities
{
    [Activity(Label = "AbpmLanvaRenBaseActivity")]
    public abstract class AbpmLanvaRenBaseActivity : AbpmBaseActivity
    {
        protected AbpmLanvaRenHelper mLanvaRenHelper;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mLanvaRenHelper = new AbpmLanvaRenHelper(this);
        }

        protected async Task DownloadAsync(bool checkPatient = true, TimeSpan? morningStartTime = null)
        {
            await mLanvaRenHelper.ConnectAsync();
            var systemInfo = await mLanvaRenHelper.GetSystemInfoAsync();
            var patientId = mLanvaRenHelper.GetPatientId(systemInfo);

            Logger.Info("Device Patient ID: {0}", patientId);
            // When the device's patient differs, only a logged-in doctor may go on, and only after
            // confirming. A patient user gets a DifferentPatient error, and a "no" answer ends
            // without downloading.
            if (checkPatient && !UserHelper.CurrentUser.Id.Equals(patientId))
            {
                Logger.Warn("Patient of device is different form logged patient!");

                if (UserHelper.CurrentDoctor == null)
                {
                    throw new AbpmException(AbpmException.Type.DifferentPatient);
                }

                var result = await ShowSaveDifferentPatient(patientId);
                if (result == QuestionResult.Positive)
                {
                    // No wake-up time is passed here, so UploadAsync will ask the user for one.
                    await DoDownloadAsync(patientId, systemInfo);
                }
            }
            else
            {
                await DoDownloadAsync(UserHelper.CurrentUser.Id, systemInfo, morningStartTime);
            }
        }

        private async Task DoDownloadAsync(string patientId, SyreliaABPSystemInfo systemInfo, TimeSpan? morningStartTime = null)
        {
            var holterData = await mLanvaRenHelper.DownloadAsync(systemInfo);
            // This overwrites whatever wake-up time the downloaded data carried, and a null here
            // makes UploadAsync prompt.
            holterData.MorningStartTime = morningStartTime;

            await UploadAsync(holterData, patientId);
            
            // The reset is reached only after the upload returned without throwing, so a failed
            // upload leaves the data on the device.
            await mLanvaRenHelper.ResetDevice();
        }

        protected override void OnDestroy()
        {
            Logger.Info("Enter");
            base.OnDestroy();

            if (mLanvaRenHelper != null)
            {
                mLanvaRenHelper.Disconnect();
            }
        }
    }
}
