/*
 * Base for server records: it gives each record an id, JSON output through JsonHelper, and
 * equality by id.
 */
using Newtonsoft.Json;
using garderen.Helpers;

namespace garderen.Domain
{
    public class DomainBase
    {
        public string ToJson()
        {
            return JsonHelper.ToJson(this);
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Two records are equal by id only when both ids are non-empty; otherwise equality falls
        /// back to reference identity.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is DomainBase && !string.IsNullOrEmpty((obj as DomainBase).Id) && !string.IsNullOrEmpty(Id))
				? (obj as DomainBase).Id.Equals(Id)
                : ReferenceEquals(this, obj);
        }

        /// <summary>
        /// Hashes the id when there is one, so records with equal ids hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return string.IsNullOrEmpty(Id) ? base.GetHashCode() : Id.GetHashCode();
        }
    }
}
