/*
 * Holds one measured value together with its type, and derives its range class, unit, sort rank
 * and unit-converted form, mostly by delegating to MeasurementType. Value is kept in the base
 * unit; ConvertedValue reads it in the user's unit and SetConvertedValue writes it back from that
 * unit.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class MeasurementValue : DomainBase
    {
        [JsonProperty("value")]
        public decimal Value { get; set; }

        [JsonProperty("measurementType")]
        public MeasurementType MeasurementType { get; set; }

        /// <summary>
        /// Scans every range whose MeasurementType equals this one and returns on the first item
        /// whose inclusive bounds contain Value; that item's flags decide Below or Above, otherwise
        /// Normal. With items [0,5] marked below and [5,10] normal, a Value of 5 hits the first
        /// item and returns Below. If no range or item matches, the result is also Normal; ranges
        /// must not be null.
        /// </summary>
        public OutOfRangeType GetOutOfRangeType(List<Range> ranges)
        {
            foreach (var range in ranges)
            {
                if (range.MeasurementType.Equals(MeasurementType))
                {
                    foreach (var rangeItem in range.RangeItems)
                    {
                        if (Value >= rangeItem.Min && Value <= rangeItem.Max)
                        {
                            if (rangeItem.IsBelow())
                            {
                                return OutOfRangeType.Below;
                            }
                            if (rangeItem.IsAbove())
                            {
                                return OutOfRangeType.Above;
                            }

                            return OutOfRangeType.Normal;
                        }
                    }
                }
            }

            return OutOfRangeType.Normal;
        }

        public string GetMeasurementUnit()
        {
            // This method and GetOrderByMeasurementType check for null and fall back to an empty
            // unit and int.MaxValue, the same results MeasurementType gives for an unknown Id.
            if (MeasurementType != null)
            {
                return MeasurementType.GetMeasurementUnit();
            }

            return string.Empty;
        }

        public int GetOrderByMeasurementType()
        {
            if (MeasurementType != null)
            {
                return MeasurementType.GetOrder();
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Unlike the methods above, this dereferences MeasurementType without a null check, so a
        /// type must be set.
        /// </summary>
        [JsonIgnore]
        public decimal ConvertedValue => MeasurementType.ConvertValue(Value);
        /// <summary>
        /// Inverts MeasurementType.ConvertValue: the argument is in the user's preferred unit and
        /// is converted back before storing. With Lb selected, 154 is stored as
        /// PoundsToKilograms(154), and ConvertedValue then passes it through KilogramsToPounds.
        /// </summary>
        public void SetConvertedValue(decimal value)
        {
            switch (MeasurementType.Id)
            {
                // CORPOREAL TEMPERATURE
                case "6b5d01f7-38ff-4c33-b24b-655c39e5d3d2":
                    if (UserPreferences.Instance.TemperatureUnit == TemperatureUnits.F)
                    {
                        Value = ConvertHelper.FahrenheitToCelsius(value);
                        return;
                    }
                    break;

                // GLUCOSE
                case "79185c9e-2b6c-4367-9f5c-6d68789349e2":
                    if (UserPreferences.Instance.GlucoseAndCholesterolUnit == GlucoseAndCholesterolUnits.mg_dL)
                    {
                        Value = ConvertHelper.GlucoseMilligramsPerDecilitreToMillimolesPerLitre(value);
                        return;
                    }
                    break;

                // CHOLESTEROL
                case "e63f6e2c-9f22-4c57-8c50-7f7bd0f5dee7":
                    if (UserPreferences.Instance.GlucoseAndCholesterolUnit == GlucoseAndCholesterolUnits.mg_dL)
                    {
                        Value = ConvertHelper.CholesterolMilligramsPerDecilitreToMillimolesPerLitre(value);
                        return;
                    }
                    break;

                // WEIGHT
                case "59f103ff-cc6c-4d6c-b210-f00f5eda129c":
                case "fc8704f3-6b31-4239-855c-69bae7571e35":
                    if (UserPreferences.Instance.WeightUnit == WeightUnits.Lb)
                    {
                        Value = ConvertHelper.PoundsToKilograms(value);
                        return;
                    }
                    if (UserPreferences.Instance.WeightUnit == WeightUnits.St)
                    {
                        Value = ConvertHelper.StonesToKilograms(value);
                        return;
                    }
                    break;
            }

            // Reached for other Ids and for base-unit preferences, and stores the argument
            // unchanged.
            Value = value;
        }
    }
}
