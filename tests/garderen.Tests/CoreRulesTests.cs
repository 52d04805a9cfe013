/*
 * Checks the rule that finds measurement values lying outside the normal item of a range, using a
 * range split into low, normal and upper items. It also covers the inclusive edges of the normal
 * item and a second value whose type is a separate instance with the same id.
 */
using System.Collections.Generic;
using System.Linq;
using garderen.Domain;
using Xunit;

namespace garderen.Tests
{
    public class CoreRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test case, so the app is started again before each
        /// row of the theory.
        /// </summary>
        public CoreRulesTests()
        {
            App.Start();
        }

        /// <summary>
        /// Worked rows: 45 falls in the 0–59 item coded L, so it counts; 60 and 90 are the edges of
        /// the 0–90… rather the 60–90 item coded N, so both edges count as normal; 91 is the first
        /// value of the U item.
        /// </summary>
        [Theory]
        [InlineData(45, true)]
        [InlineData(75, false)]
        [InlineData(120, true)]
        [InlineData(60, false)]
        [InlineData(90, false)]
        [InlineData(91, true)]
        public void EcgRateOutsideTheNormalRangeItemIsOutOfRange(int bpm, bool outOfRange)
        {
            var ecg = new MeasurementType { Id = "ecg-bpm" };
            var range = new Range
            {
                Min = 0, Max = 350, MeasurementType = ecg,
                RangeItems = new List<RangeItem>
                {
                    new RangeItem { Min = 0, Max = 59, RangeItemLevel = new RangeItemLevel { Code = "L" } },
                    new RangeItem { Min = 60, Max = 90, RangeItemLevel = new RangeItemLevel { Code = "N" } },
                    new RangeItem { Min = 91, Max = 350, RangeItemLevel = new RangeItemLevel { Code = "U" } },
                },
            };
            var measurement = new Measurement
            {
                MeasurementValues = new List<MeasurementValue>
                {
                    new MeasurementValue { MeasurementType = ecg, Value = bpm },
                    // The type again, as another instance with the same id, with a normal value.
                    new MeasurementValue { MeasurementType = new MeasurementType { Id = "ecg-bpm" }, Value = 75 },
                },
            };

            var found = measurement.GetOutOfRanges(new List<Range> { range });

            // Only the first value can be found, because the second one is always 75, inside the N
            // item, so the count is exactly 1 or 0.
            Assert.Equal(outOfRange ? 1 : 0, found.Count);
            // The two type instances collapse into one set entry only if MeasurementType equality
            // and hashing go by Id, which the shared range lookup relies on.
            Assert.Single(new HashSet<MeasurementType>(measurement.MeasurementValues.Select(v => v.MeasurementType)));
        }
    }
}
