/*
 * One band inside a Range, with bounds, a name and a level.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
	public class RangeItem : DomainBase
	{
		[JsonProperty("min")]
		public decimal Min { get; set; }

		[JsonProperty("max")]
		public decimal Max { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("rangeItemLevel")]
		public RangeItemLevel RangeItemLevel { get; set; }

		/// <summary>
		/// Each test is false when no level is attached, so a band without a level is neither
		/// normal, below nor above.
		/// </summary>
		public bool IsNormal()
		{
			return RangeItemLevel != null && RangeItemLevel.IsNormal();
		}

		public bool IsBelow()
		{
			return RangeItemLevel != null && RangeItemLevel.IsBelow();
		}

		public bool IsAbove()
		{
			return RangeItemLevel != null && RangeItemLevel.IsAbove();
		}
	}
}
