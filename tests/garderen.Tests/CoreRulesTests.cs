using System.Collections.Generic;
using System.Linq;
using garderen.Domain;
using garderen.Helpers;
using Xunit;

namespace garderen.Tests
{
    public class CoreRulesTests
    {
        public CoreRulesTests()
        {
            App.Start();
        }

        [Fact]
        public void BorsamCommandFrameCarriesLengthCodeDataAndAZeroSumCheckByte()
        {
            var frame = AbpmBorsamProtocolHelper.CreateSetInitialInflateCommand("180");

            Assert.Equal(new byte[] { 0x23, 0x07, 0x00, 0x60, 0xB4, 0x00 }, frame.Take(6).ToArray());
            Assert.Equal(7, frame.Length);
            Assert.Equal(0, frame.Sum(b => b) % 256);
        }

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
                MeasurementValues = new List<MeasurementValue> { new MeasurementValue { MeasurementType = ecg, Value = bpm } },
            };

            var found = measurement.GetOutOfRanges(new List<Range> { range });

            Assert.Equal(outOfRange ? 1 : 0, found.Count);
        }
    }
}
