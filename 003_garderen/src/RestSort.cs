/*
 * Describes one sort order in a paged REST response; Newtonsoft.Json fills each property from the
 * JSON field named in its attribute.
 */
using System;
using Newtonsoft.Json;

namespace garderen
{
	/// <summary>
	/// Rest sort.
	/// </summary>
	public class RestSort	{

		[JsonProperty("direction")]
		public string Direction { get; set; }

		[JsonProperty("property")]
		public string Property { get; set; } 

		[JsonProperty("ignoreCase")]
		public Boolean IgnoreCase { get; set; }

		[JsonProperty("nullHandling")]
		public string NullHandling { get; set; }

		[JsonProperty("ascending")]
		public Boolean Ascending { get; set; }
	}
}
