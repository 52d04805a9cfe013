/*
 * A user record as exchanged in JSON, with identity, credentials, roles, groups, contact data,
 * info, details and company. GetAge derives the age from BirthDate, and Measurement uses it for
 * derived values. IsDoctor classifies the user from the Type string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using garderen.Helpers;

namespace garderen.Domain
{
    public class User : DomainBase
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Serialized under "password" like the other fields; Measurement.Save reads it from the
        /// current user for the ECG upload.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("roles")]
        public List<Role> Roles { get; set; }

        [JsonProperty("userGroups")]
        public List<UserGroup> UserGroups { get; set; }

        /// <summary>
        /// BirthDate goes through DateConverter, not the UTC converter that the recording records
        /// use for their times.
        /// </summary>
        [JsonProperty("birthDate"), JsonConverter(typeof(DateConverter))]
        public DateTime BirthDate { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("userInfo")]
        public UserInfo UserInfo { get; set; }

        [JsonProperty("userDetail")]
        public UserDetail UserDetail { get; set; }

        [JsonProperty("company")]
        public Company Company { get; set; }

        public int GetAge()
        {
            return UserHelper.CalculateAge(BirthDate);
        }

        /// <summary>
        /// The comparison ignores case through ToUpper, so "doctor" and "Operator" both give true;
        /// Type must not be null.
        /// </summary>
        [JsonIgnore]
        public bool IsDoctor
        {
            get
            {
                String type = Type.ToUpper();
                return type.Equals("DOCTOR") || type.Equals("OPERATOR");
            }
        }
    }
}
