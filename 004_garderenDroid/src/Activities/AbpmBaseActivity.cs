/*
 * Provides shared steps for ABPM holter activities: uploading a recording, checking that it
 * belongs to the logged-in patient, asking yes/no questions that show a patient's details, and
 * turning failures into error dialogs. UploadAsync makes sure a wake-up time is set, asking the
 * user when it is missing, and then DoUploadAsync converts it to UTC and posts the measurement. A
 * null server reply becomes an AbpmException. ManageAbpmException maps each AbpmException type to
 * a message, so the exceptions thrown by the upload and the patient check end up as readable
 * errors once a caller catches them and passes them in.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Threading.Tasks;
using garderen.Domain;
using garderen.Droid.Helpers;
using garderen.Droid.Utility;
using garderen.Helpers;
using garderen.Network;
using Environment = System.Environment;

namespace garderen.Droid.Activities
{
    [Activity(Label = "AbpmBaseActivity")]
    public class AbpmBaseActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// When no wake-up time is set, the user is asked for one and the upload waits for the
        /// answer, so the returned task completes only after the upload does.
        /// </summary>
        protected async Task UploadAsync(AbpmHolterValue data, string patientId)
        {
            Logger.Info("Enter");
            if (data.MorningStartTime == null)
            {
                var resText = GetString(Resource.String.insert_wakeup_time);
                // The dialog's callback completes this source with the chosen time, which lets the
                // method await a user answer like any other task.
                var wakeUpTime = new TaskCompletionSource<TimeSpan>();
                UIHelper.ShowMessageWithTimeInput(this, resText, wakeUpTime.SetResult);
                // If the dialog never calls back, this await never finishes and no upload happens.
                data.MorningStartTime = await wakeUpTime.Task;
                await DoUploadAsync(data, patientId);
            }
            else
            {
                await DoUploadAsync(data, patientId);
            }
        }

        private async Task DoUploadAsync(AbpmHolterValue data, string patientId)
        {
            Logger.Info("Enter");
            // Reads .Value, so MorningStartTime must already be set, which UploadAsync ensures.
            // The UTC value overwrites the local time on data itself.
            data.MorningStartTime = DateHelper.LocalTimeToUtcTime(data.MorningStartTime.Value);

            // The posted object bundles a fixed device id, the patient, the recording time, the
            // whole holter data and the current working group.
            var measurement = new MeasurementMetadata
            {
                DeviceId = "ABX_ABPM_HOLTER_DEVICE",
                PatientId = patientId,
                RecordingDateTime = data.RecordingDateTime,
                AbpmHolterValue = data,
                Measurement = new Measurement
                {
                    UserGroup = UserHelper.CurrentWorkingGroup
                }
            };

            var result = await Services.PostObjectAsync<MeasurementMetadata>("/abpmholtermeasurements/upload", measurement, timeout: 60000);
            // A null reply counts as a failed upload, which ManageAbpmException shows as the
            // cannot-save message.
            if (result == null)
            {
                throw new AbpmException(AbpmException.Type.UploadError);
            }

            Logger.Info("Upload executed successfully!");
        }

        /// <summary>
        /// Throws DifferentPatient when the given id differs from the logged-in user's id. A match
        /// returns without effect.
        /// </summary>
        protected void CheckPatient(string patientId)
        {
            if (!UserHelper.CurrentUser.Id.Equals(patientId))
            {
                throw new AbpmException(AbpmException.Type.DifferentPatient);
            }
        }

        /// <summary>
        /// Fetches the patient and shows a yes/no warning listing the name, birth date, tax code
        /// when present, recording date and, only when recordNum is above zero, the record number;
        /// the default 0 leaves that line out. If the fetch gives null, the ?. operators leave each
        /// value blank and nothing throws.
        /// </summary>
        protected async Task<QuestionResult> ShowPreviousHolterNotSavedWarn(string patientId, string recordingDate, int recordNum = 0)
        {
            Logger.Info("Enter - Patiend id: {0}, Recording date: {1}, Record number: {2}", patientId, recordingDate, recordNum);

            string address = $"patients\\{patientId}";
            var user = await Services.GetObjectAsync<User>(address);

            string question = GetString(Resource.String.abpm_previous_not_saved);

            var questionBuilder = new System.Text.StringBuilder(question)
                .AppendLine()
                .AppendLine();

            questionBuilder.AppendFormat("{0}: {1}{2}", GetString(Resource.String.first_name), user?.FirstName, Environment.NewLine);
            questionBuilder.AppendFormat("{0}: {1}{2}", GetString(Resource.String.last_name), user?.LastName, Environment.NewLine);
            // The birth date prints day first, e.g. 5 March 1980 gives 05/03/1980.
            questionBuilder.AppendFormat("{0}: {1:dd/MM/yyyy}{2}", GetString(Resource.String.birth_date), user?.BirthDate, Environment.NewLine);

            if (!string.IsNullOrEmpty(user?.TaxCode))
            {
                questionBuilder.AppendFormat("{0}: {1}{2}", GetString(Resource.String.taxcode), user.TaxCode, Environment.NewLine);
            }
            questionBuilder.AppendFormat("{0}: {1}{2}", GetString(Resource.String.recording_date), recordingDate, Environment.NewLine);
            if (recordNum > 0)
            {
                questionBuilder.AppendFormat("{0}: {1}{2}", GetString(Resource.String.record_number), recordNum, Environment.NewLine);
            }

            return await UIHelper.WaitQuestionResultTask(this, GetString(Resource.String.attention), questionBuilder.ToString(), GetString(Resource.String.yes), GetString(Resource.String.no));
        }

        /// <summary>
        /// Builds the same patient details as ShowPreviousHolterNotSavedWarn, under a different
        /// question and without the recording date or record number lines.
        /// </summary>
        protected async Task<QuestionResult> ShowSaveDifferentPatient(string patientId)
        {
            Logger.Info("Enter - Patient ID: {0}", patientId);

            string address = $"patients\\{patientId}";
            var user = await Services.GetObjectAsync<User>(address);

            string question = GetString(Resource.String.abpm_save_different_patient);

            var questionBuilder = new System.Text.StringBuilder(question)
                .AppendLine()
                .AppendLine();

            questionBuilder.AppendFormat("{0}: {1}{2}", GetString(Resource.String.first_name), user?.FirstName, Environment.NewLine);
            questionBuilder.AppendFormat("{0}: {1}{2}", GetString(Resource.String.last_name), user?.LastName, Environment.NewLine);
            questionBuilder.AppendFormat("{0}: {1:dd/MM/yyyy}{2}", GetString(Resource.String.birth_date), user?.BirthDate, Environment.NewLine);
            if (!string.IsNullOrEmpty(user?.TaxCode))
            {
                questionBuilder.AppendFormat("{0}: {1}{2}", GetString(Resource.String.taxcode), user.TaxCode, Environment.NewLine);
            }

            return await UIHelper.WaitQuestionResultTask(this, GetString(Resource.String.attention), questionBuilder.ToString(), GetString(Resource.String.yes), GetString(Resource.String.no));
        }

        /// <summary>
        /// action is handed to the error dialog only for an AbpmException. Any other exception goes
        /// to ManageError, and action is not passed on.
        /// </summary>
        protected void ManageAbpmException(Exception ex, Action action = null)
        {
            Logger.Info("Enter");
            if (ex is AbpmException)
            {
                Logger.Error(ex, "");
                var abpmEx = ex as AbpmException;

                string message;
                switch (abpmEx.ErrorType)
                {
                    case AbpmException.Type.DeviceNotConnected:
                        message = GetString(Resource.String.abpm_holter_device_not_connected);
                        break;
                    case AbpmException.Type.DeviceNotAuthorized:
                        message = GetString(Resource.String.device_not_authorized);
                        break;
                    case AbpmException.Type.DifferentPatient:
                        message = GetString(Resource.String.abpm_holter_different_patient);
                        break;
                    case AbpmException.Type.UploadError:
                        message = GetString(Resource.String.error_cannot_save_measurement);
                        break;
                    case AbpmException.Type.NoDataToDownload:
                        message = GetString(Resource.String.abpm_no_result_available);
                        break;
                    case AbpmException.Type.InitializeError:
                        message = GetString(Resource.String.abpm_initialize_error);
                        break;
                    // Any type not listed above falls back to the generic error text.
                    default:
                        message = GetString(Resource.String.generic_error);
                        break;
                }

                UIHelper.ShowMessage(this, message, GetString(Resource.String.error), action);
            }
            else
            {
                ManageError(ex);
            }
        }
    }
}
