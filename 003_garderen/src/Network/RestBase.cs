/*
 * Holds one page of a paged REST response, with Newtonsoft.Json mapping JSON names such as
 * "content" and "totalPages" onto these properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using garderen.Domain;

namespace garderen.Network
{
	/// <summary>
	/// Rest base.
	/// </summary>
	public class RestBase<T> where T : DomainBase {

		[JsonProperty("content")]
		public List<T> Items { get; set; } 

		[JsonProperty("last")]
		public Boolean Last {get; set;} 

		[JsonProperty("totalPages")]
		public int TotalPages { get; set; } 

		[JsonProperty("totalElements")]
		public int TotalElements { get; set; } 

		[JsonProperty("size")]
		public int Size { get; set; }

		[JsonProperty("number")]
		public int Number { get; set; } 

		/// <summary>
		/// JsonIgnore takes precedence over JsonProperty, so Newtonsoft.Json neither reads nor
		/// writes "sort".
		/// </summary>
		[JsonIgnore]
		[JsonProperty("sort")]
		public List<RestSort> Sort { get; set; }

		[JsonProperty("numberOfElements")]
		public int NumberOfElements { get; set; } 

		[JsonProperty("first")]
		public Boolean First { get; set; } 
		
	}
}
