using System.Collections.Generic;
using Newtonsoft.Json;
using garderen.Domain;

namespace garderen.Network
{
	/// <summary>
	/// Hateoas base dto.
	/// </summary>
	public class HateoasBase<T> where T : DomainBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="garderen.Network.HateoasBase{T}"/> class.
		/// </summary>
		public HateoasBase ()
		{
		}

		/// <summary>
		/// Gets or sets the embedded list of objects inside _embedded hateoas tag.
		/// </summary>
		/// <value>The items.</value>
		public virtual List<T> Items { get; set; }
	}
}
