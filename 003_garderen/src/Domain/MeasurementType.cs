/*
 * Describes one kind of measurement and maps its Id, by exact string match, to a display unit, a
 * sort rank, a calculated flag and a value conversion. For weight, temperature and
 * glucose/cholesterol, the unit text and the conversion read the current UserPreferences singleton
 * on every call, so both follow the user's unit choice as soon as it changes. ConvertValue turns a
 * stored value into the preferred unit, and MeasurementValue.SetConvertedValue does the reverse
 * for the same Ids, so the two Id lists must be kept in step.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class MeasurementType : DomainBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("measurementCategory")]
        public MeasurementCategory MeasurementCategory { get; set; }

        /// <summary>
        /// Builds the lookup key by prefixing TYPE_ and replacing every hyphen with an underscore,
        /// so an Id of 'ab-12' becomes 'TYPE_ab_12'; Id must not be null, since Replace is called
        /// on it.
        /// </summary>
        [JsonIgnore] public string TranslatedName => Translator
            .Translate($"TYPE_{Id.Replace("-", "_")}");

        /// <summary>
        /// Compares Id as a case-sensitive string, so an Id that differs only in letter case falls
        /// through to the empty string, as does any Id not listed.
        /// </summary>
        public string GetMeasurementUnit()
        {
            // loop through the possible values  
            switch (Id)
            {
                case "3849fbd7-b09b-47f4-959f-32ff71a23661":
                case "3d5837ed-5959-4f93-bcd5-7b767a313bb3":
                case "491998cc-8b4f-4e84-8c51-1c2485fb1846":
                    return "mmHg";

                // WEIGHT
                case "59f103ff-cc6c-4d6c-b210-f00f5eda129c":
                case "fc8704f3-6b31-4239-855c-69bae7571e35":
                    // This group and the next two return the unit of the user's current
                    // preference, which must agree with what ConvertValue produces for the same
                    // Id.
                    return UserPreferences.Instance.GetWeightUnitAsString();

                // CORPOREAL TEMPERATURE
                case "6b5d01f7-38ff-4c33-b24b-655c39e5d3d2":
                    return UserPreferences.Instance.GetTemperatureUnitAsString();

                // GLUCOSE/CHOLESTEROL
                case "79185c9e-2b6c-4367-9f5c-6d68789349e2":
                case "e63f6e2c-9f22-4c57-8c50-7f7bd0f5dee7":
                    return UserPreferences.Instance.GetGlucoseAndCholesterolUnits();

                case "fb84197c-b83e-451e-afd1-68ad04c1b7e7":
                case "7e42d196-48c4-489b-90ea-a317820bd2cf":
                    return "BPM";

                case "8c0a50da-a074-49f8-bdc4-bcbc88b2f87a":
                case "d7bf4f57-31d0-4253-ac62-ba21464e8a03":
                case "e1c2579e-f305-484c-9d6e-6f71984de41d":
                case "fb8c424d-ce03-4201-a76e-fa75a8281550":
                    return "%";

                case "b86dfeca-678d-4fa8-8993-a0b64ad5cf82":
                    // The text contains HTML superscript markup, so the caller has to render it as
                    // HTML for it to show correctly.
                    return "Kg/m<sup><small>2</small></sup>";

                case "bb4b1c95-89ba-4795-a497-3a2e5b4b2605":
                case "d7adec2e-83f9-4ce0-9136-033b8a0fb17b":
                case "e698e660-63a6-4415-966d-4fc474303731":
                    return "cm";

                case "41f17186-afe2-4227-b13d-23ebe147d56d":
                    return "cal/day";

                case "d5c42bb4-b1bd-46ab-bea4-479b9b01fcce":
                    return "bpm";
            }

            return string.Empty;
        }

        /// <summary>
        /// Gives each listed Id a small rank and every other Id int.MaxValue, so an ascending sort
        /// on this value places unlisted types after all listed ones. Ranks repeat across Ids
        /// (several return 1), so ordering among them is left to the sort.
        /// </summary>
        public int GetOrder()
        {
            // loop through the possible values
            switch (Id)
            {
                case "3849fbd7-b09b-47f4-959f-32ff71a23661":
                    return 3;

                case "3d5837ed-5959-4f93-bcd5-7b767a313bb3":
                    return 2;

                case "491998cc-8b4f-4e84-8c51-1c2485fb1846":
                    return 1;

                case "fb84197c-b83e-451e-afd1-68ad04c1b7e7":
                    return 4;

                case "59f103ff-cc6c-4d6c-b210-f00f5eda129c":
                    return 1;

                case "fc8704f3-6b31-4239-855c-69bae7571e35":
                    return 6;

                case "6b5d01f7-38ff-4c33-b24b-655c39e5d3d2":
                    return 1;

                case "79185c9e-2b6c-4367-9f5c-6d68789349e2":
                    return 1;

                case "e63f6e2c-9f22-4c57-8c50-7f7bd0f5dee7":
                    return 2;

                case "8c0a50da-a074-49f8-bdc4-bcbc88b2f87a":
                    return 4;

                case "d7bf4f57-31d0-4253-ac62-ba21464e8a03":
                    return 1;

                case "7e42d196-48c4-489b-90ea-a317820bd2cf":
                    return 2;

                case "e1c2579e-f305-484c-9d6e-6f71984de41d":
                    return 5;

                case "fb8c424d-ce03-4201-a76e-fa75a8281550":
                    return 3;

                case "b86dfeca-678d-4fa8-8993-a0b64ad5cf82":
                    return 2;

                case "bb4b1c95-89ba-4795-a497-3a2e5b4b2605":
                    return 1;

                case "d7adec2e-83f9-4ce0-9136-033b8a0fb17b":
                    return 2;

                case "e698e660-63a6-4415-966d-4fc474303731":
                    return 3;

                case "41f17186-afe2-4227-b13d-23ebe147d56d":
                    return 7;

                case "d5c42bb4-b1bd-46ab-bea4-479b9b01fcce":
                    return 1;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// True for exactly three Ids; every other Id, including unknown ones, is reported as not
        /// calculated.
        /// </summary>
        public bool IsCalculated()
        {
            // loop through the possible values
            switch (Id)
            {
                case "3849fbd7-b09b-47f4-959f-32ff71a23661":
                case "b86dfeca-678d-4fa8-8993-a0b64ad5cf82":
                case "41f17186-afe2-4227-b13d-23ebe147d56d":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Treats the input as Celsius, mmol/L or kilograms, as the converter names show, and
        /// converts it to the user's preferred unit; each break leaves the switch and returns the
        /// input unchanged.
        /// </summary>
        public decimal ConvertValue(decimal value)
        {
            switch (Id)
            {
                // CORPOREAL TEMPERATURE
                case "6b5d01f7-38ff-4c33-b24b-655c39e5d3d2":
                    if (UserPreferences.Instance.TemperatureUnit == TemperatureUnits.F)
                    {
                        return ConvertHelper.CelsiusToFahrenheit(value);
                    }
                    break;
                // GLUCOSE
                case "79185c9e-2b6c-4367-9f5c-6d68789349e2":
                    // Glucose and cholesterol share one preference but use separate converters, so
                    // the two cases cannot be merged.
                    if (UserPreferences.Instance.GlucoseAndCholesterolUnit == GlucoseAndCholesterolUnits.mg_dL)
                    {
                        return ConvertHelper.GlucoseMillimolesPerLitreToMilligramsPerDecilitre(value);
                    }
                    break;
                // CHOLESTEROL
                case "e63f6e2c-9f22-4c57-8c50-7f7bd0f5dee7":
                    if (UserPreferences.Instance.GlucoseAndCholesterolUnit == GlucoseAndCholesterolUnits.mg_dL)
                    {
                        return ConvertHelper.CholesterolMillimolesPerLitreToMilligramsPerDecilitre(value);
                    }
                    break;
                // WEIGHT
                case "59f103ff-cc6c-4d6c-b210-f00f5eda129c":
                case "fc8704f3-6b31-4239-855c-69bae7571e35":
                    // Pounds is tested before stones; with Kg or Unknown selected neither test
                    // matches and the kilogram value is returned as is. For example, with Lb
                    // selected an input of 70 goes through KilogramsToPounds.
                    if (UserPreferences.Instance.WeightUnit == WeightUnits.Lb)
                    {
                        return ConvertHelper.KilogramsToPounds(value);
                    }
                    if (UserPreferences.Instance.WeightUnit == WeightUnits.St)
                    {
                        return ConvertHelper.KilogramsToStones(value);
                    }
                    break;
            }

            return value;
        }
    }
}
