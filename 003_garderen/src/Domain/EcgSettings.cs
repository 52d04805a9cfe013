/*
 * Display and filter settings for ECG traces; converting one to a string gives its JSON form
 * through JsonHelper.
 */
using garderen.Helpers;

namespace garderen.Domain
{
    public class EcgSettings
    {
        public double MmSec { get; set; }

        public double MmPerMVolt { get; set; }

        public double Filter { get; set; }

        public double Zoom { get; set; }

        public bool FilterEnable { get; set; }

        public override string ToString()
        {
            return JsonHelper.ToJson(this);
        }
    }
}
