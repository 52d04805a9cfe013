/*
 * Classifies a band by its code: normal needs the exact code, while below and above need only the
 * code's first letter.
 */
using System;
using Newtonsoft.Json;

namespace garderen.Domain
{
	public class RangeItemLevel : DomainBase
	{
		protected const string CODE_NORMAL = "N";
		protected const string CODE_BELOW = "L";
		protected const string CODE_ABOVE = "U";

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("order")]
		public int Order { get; set; }

		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("color")]
		public string Color { get; set; }

		/// <summary>
		/// Code must not be null; a code such as "U2" counts as above and never as normal.
		/// </summary>
		public bool IsNormal()
		{
			return Code.Equals(CODE_NORMAL);
		}

		public bool IsAbove()
		{
			return Code.StartsWith(CODE_ABOVE);
		}

		public bool IsBelow()
		{
			return Code.StartsWith(CODE_BELOW);
		}
	}
}
