/*
 * A measurement with its values, category, patient, reports and group, which can add derived
 * values, find values outside normal ranges and send itself to the server. Save posts this object
 * as JSON, or sends a multipart upload when EcgData is set. It then checks the server's returned
 * copy against SharedData.Ranges and posts one out-of-range record for each value outside its
 * normal band. On the JSON path the object is posted as it stands, so values appended by Calculate
 * are sent only if Calculate ran first.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using garderen.Network;
using garderen.Helpers;
using System.Threading.Tasks;

namespace garderen.Domain
{
    public class Measurement : DomainBase
    {
        [JsonProperty("date"), JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime Date { get; set; }

        [JsonProperty("measurementCategory")]
        public MeasurementCategory MeasurementCategory { get; set; }

        [JsonProperty("measurementValues")]
        public List<MeasurementValue> MeasurementValues { get; set; }

        [JsonProperty("patient")]
        public User Patient { get; set; }

        [JsonProperty("medicalReports")]
        public List<MedicalReport> MedicalReports { get; set; }

        [JsonProperty("userGroup")]
        public UserGroup UserGroup { get; set; }

        public bool IsOffline { get; set; }

        /// <summary>
        /// False both when MedicalReports is null and when it is empty.
        /// </summary>
        public bool HasMedicalReports { get { return MedicalReports != null && MedicalReports.Count > 0; } }

        /// <summary>
        /// True whenever no user group is attached; JsonIgnore keeps it out of the serialized form.
        /// </summary>
        [JsonIgnore]
        public bool IsSelfMade { get { return UserGroup == null; } }

        /// <summary>
        /// When set, Save takes the multipart upload path instead of the JSON post.
        /// </summary>
        public RestMultipart EcgData { get; set; }

        /// <summary>
        /// Builds an unsaved ECG measurement for the current user with a single value equal to bpm.
        /// The patient copies only the current user's id and info, and both stay null when no user
        /// is current.
        /// </summary>
        public static Measurement CreateEcgMeasurement(DateTime measurementDate, RestMultipart ecgData, decimal bpm)
        {
            return new Measurement()
            {
                Date = measurementDate,
                Patient = new User() { Id = UserHelper.CurrentUser?.Id, UserInfo = UserHelper.CurrentUser?.UserInfo },
                MeasurementCategory = new MeasurementCategory
                {
                    Id = "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890",
                    Code = "ECG",
                },
                MeasurementValues = new List<MeasurementValue>
                {
                    new MeasurementValue
                    {
                        // The value's type has only its id set; its other fields stay empty.
                        MeasurementType = new MeasurementType
                        {
                            Id = "d5c42bb4-b1bd-46ab-bea4-479b9b01fcce"
                        },
                        Value = bpm
                    }
                },
                EcgData = ecgData
            };
        }

        /// <summary>
        /// Maps each type id found in MeasurementValues to the min and max of a normal item, taken
        /// from ranges whose type equals that value's type. Types with no matching range, or no
        /// normal item, get no entry. Matching uses DomainBase equality, so it goes by id when both
        /// ids are set.
        /// </summary>
        protected Dictionary<string, Threshold> GetNormalThresholds(List<Range> ranges)
        {
            Dictionary<string, Threshold> normalThresholds = new Dictionary<string, Threshold>();
            foreach (var measurementValue in MeasurementValues)
            {
                foreach (var range in ranges)
                {
                    MeasurementType measurementType = measurementValue.MeasurementType;
                    if (range.MeasurementType.Equals(measurementType))
                    {
                        foreach (var rangeItem in range.RangeItems)
                        {
                            if (rangeItem.IsNormal())
                            {
                                // A type with two normal items, or a value type repeated in
                                // MeasurementValues, keeps the last normal item read.
                                normalThresholds[measurementType.Id] = new Threshold
                                {
                                    Min = rangeItem.Min,
                                    Max = rangeItem.Max
                                };
                            }
                        }
                    }
                }
            }
            return normalThresholds;
        }

        /// <summary>
        /// Returns one entry per value lying strictly outside its type's normal bounds, and values
        /// whose type has no threshold are never reported. For example, with a normal band of 60 to
        /// 100, the values 59 and 101 are reported, while 60 and 100 are not.
        /// </summary>
        public List<OutOfRangeMeasurement> GetOutOfRanges(List<Range> ranges)
        {
            List<OutOfRangeMeasurement> outOfRanges = new List<OutOfRangeMeasurement>();
            Dictionary<string, Threshold> normalThresholds = GetNormalThresholds(ranges);
            foreach (MeasurementValue measurementValue in MeasurementValues)
            {
                if (normalThresholds.ContainsKey(measurementValue.MeasurementType.Id))
                {
                    Threshold normalThreshold = normalThresholds[measurementValue.MeasurementType.Id];
                    if (measurementValue.Value < normalThreshold.Min || measurementValue.Value > normalThreshold.Max)
                    {
                        OutOfRangeMeasurement outOfRange = new OutOfRangeMeasurement
                        {
                            MeasurementValue = measurementValue
                        };
                        outOfRanges.Add(outOfRange);
                    }
                }
            }
            return outOfRanges;
        }

        /// <summary>
        /// Sorts in place by the order each value gives for its type; List.Sort is not stable, so
        /// values with equal order may swap places.
        /// </summary>
        public void SortValuesByMeasurementType()
        {
            MeasurementValues.Sort((a, b) =>
                {
                    return a.GetOrderByMeasurementType().CompareTo(b.GetOrderByMeasurementType());
                });
        }

        /// <summary>
        /// Appends derived values for each calculated type in the list. Calling this twice appends
        /// duplicates.
        /// </summary>
        public void Calculate(List<MeasurementType> measurementTypes)
        {
            foreach (var measurementType in measurementTypes)
            {
                // Types not marked calculated are skipped, and a calculated type whose id matches
                // no case adds nothing.
                if (measurementType.IsCalculated())
                {
                    // The id alone decides which calculation runs, and the new value takes this
                    // type.
                    switch (measurementType.Id)
                    {
                        case "3849fbd7-b09b-47f4-959f-32ff71a23661":
                            CalculateDiaSysAverage(measurementType);
                            break;
                        case "b86dfeca-678d-4fa8-8993-a0b64ad5cf82":
                            CalculateBMI(measurementType);
                            break;
                        case "41f17186-afe2-4227-b13d-23ebe147d56d":
                            CalculateBMR(measurementType);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the last value seen for each of the two input type ids, and adds a value only when
        /// both are above zero.
        /// </summary>
        protected void CalculateDiaSysAverage(MeasurementType measurementType)
        {
            decimal sys = 0, dia = 0;
            foreach (var measurementValue in MeasurementValues)
            {
                switch (measurementValue.MeasurementType.Id)
                {
                    case "491998cc-8b4f-4e84-8c51-1c2485fb1846":
                        sys = measurementValue.Value;
                        break;
                    case "3d5837ed-5959-4f93-bcd5-7b767a313bb3":
                        dia = measurementValue.Value;
                        break;
                }
            }
            if (sys > 0 && dia > 0)
            {
                // The second input is weighted twice: sys 120 and dia 80 give (2*80 + 120) / 3 =
                // 93.33.
                decimal diaSysAverage = (2 * dia + sys) / 3;
                MeasurementValue measurementValue = new MeasurementValue();
                measurementValue.MeasurementType = measurementType;
                measurementValue.Value = diaSysAverage;
                MeasurementValues.Add(measurementValue);
            }
        }

        /// <summary>
        /// Uses the patient's height and the first value carrying the weight type id. It returns
        /// without adding anything when the patient or its info is null, or when either number is
        /// not above zero.
        /// </summary>
        protected void CalculateBMI(MeasurementType measurementType)
        {
            if (Patient == null || Patient.UserInfo == null)
            {
                return;
            }
            // A missing height becomes 0, which blocks the calculation.
            decimal height = Patient.UserInfo.Height.GetValueOrDefault();
            decimal weight = 0;
            foreach (var measurementValue in MeasurementValues)
            {
                if (measurementValue.MeasurementType.Id == "59f103ff-cc6c-4d6c-b210-f00f5eda129c")
                {
                    weight = measurementValue.Value;
                    break;
                }
            }
            if (weight > 0 && height > 0)
            {
                // Height is divided by 100 before squaring, so weight 70 and height 175 give 70 /
                // (1.75 * 1.75) = 22.86.
                decimal heightMetres = height / 100.0m;
                decimal bmi = weight / (heightMetres * heightMetres);
                MeasurementValue measurementValue = new MeasurementValue();
                measurementValue.MeasurementType = measurementType;
                measurementValue.Value = bmi;
                MeasurementValues.Add(measurementValue);
            }
        }

        /// <summary>
        /// Uses the patient's age, sex and height plus the first weight value. One set of four
        /// coefficients applies to Sex.Male and the other set to every other sex value.
        /// </summary>
        protected void CalculateBMR(MeasurementType measurementType)
        {
            if (Patient == null || Patient.UserInfo == null)
            {
                return;
            }
            // Age is computed from BirthDate through UserHelper, and it is read before the weight
            // check, so it runs even when nothing is added.
            int age = Patient.GetAge();
            Sex sex = Patient.UserInfo.Sex;
            decimal height = Patient.UserInfo.Height.GetValueOrDefault();
            decimal a = (sex == Sex.Male) ? 13.75m : 9.56m;
            decimal b = (sex == Sex.Male) ? 5.0m : 1.85m;
            decimal c = (sex == Sex.Male) ? 6.76m : 4.68m;
            decimal d = (sex == Sex.Male) ? 66.0m : 655.0m;
            decimal weight = 0;
            foreach (var measurementValue in MeasurementValues)
            {
                if (measurementValue.MeasurementType.Id == "59f103ff-cc6c-4d6c-b210-f00f5eda129c")
                {
                    weight = measurementValue.Value;
                    break;
                }
            }
            if (weight > 0 && height > 0)
            {
                // For a male aged 30 with weight 70 and height 175: 13.75*70 + 5*175 - 6.76*30 +
                // 66 = 1700.7.
                decimal bmr = a * weight + b * height - c * age + d;
                MeasurementValue measurementValue = new MeasurementValue();
                measurementValue.MeasurementType = measurementType;
                measurementValue.Value = bmr;
                MeasurementValues.Add(measurementValue);
            }
        }

        /// <summary>
        /// Returns Saved only when the measurement and every out-of-range record were posted. It
        /// stops at the first out-of-range post that fails, and any earlier ones stay sent.
        /// </summary>
        public async Task<MeasurementSaveStates> Save()
        {
            Measurement result;
            if (EcgData == null)
            {
                result = await Services.PostObjectAsync<Measurement>("measurements", this, null, 10000);
                // A null reply from the JSON post counts as a failed save.
                if (result == null)
                {
                    return MeasurementSaveStates.CannotSave;
                }
            }
            else
            {
                // Sends EcgData.Data and EcgData.Json under the part names waveform and
                // ecgmetadata, with the current user's username and password. CurrentUser is read
                // without a null check here, so it must be set.
                string uploadResult = await Services.PostDataAsync("measurements/save-ecg-waveform-and-data", EcgData.Data, UserHelper.CurrentUser.Username, UserHelper.CurrentUser.Password,
                    null, EcgData.Json, "waveform", "ecgmetadata", 60000);
                // A null or empty reply counts as failure; any other reply is parsed as the saved
                // Measurement.
                result = !string.IsNullOrEmpty(uploadResult) ? JsonHelper.FromJson<Measurement>(uploadResult) : null;
            }
            if (result != null)
            {
                // Ranges are checked on the returned copy, not on this object, so the judged
                // values and the values the records point to are those in the server's reply.
                List<OutOfRangeMeasurement> outOfRanges = result.GetOutOfRanges(SharedData.Ranges);
                foreach (var outOfRange in outOfRanges)
                {
                    var savedOutOfRange = await Services.PostObjectAsync<OutOfRangeMeasurement>("outOfRangeMeasurements", outOfRange, null, 10000);
                    if (savedOutOfRange == null)
                    {
                        return MeasurementSaveStates.CannotSaveOutOfRange;
                    }
                }
            }
            else
            {
                return MeasurementSaveStates.CannotSave;
            }
            return MeasurementSaveStates.Saved;
        }
    }
}
