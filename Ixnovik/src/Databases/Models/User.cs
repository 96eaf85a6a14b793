/*
 * Local and JSON representation of an account user, holding profile fields, role flags, and the
 * username and key that make up the credential token. Static queries return active undeleted
 * users, and GetPhones fills the Phones list from the Phone table on demand. After JSON
 * deserialization a callback checks for a missing PIN or name. It reports such a record, minus its
 * credentials, to the exception tracker without rejecting it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Text;
using Ixnovik.Exceptions;
using Ixnovik.Extensions;
using Ixnovik.Helpers;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using Newtonsoft.Json;

namespace Ixnovik.Databases.Models
{
    public class User : AccountRelatedModel
    {
        protected override string RemoteAppName => "common";

        [MaxLength(75)]
        public string Email { get; set; }
        
        [MaxLength(30)]
        public string FirstName { get; set; }
        
        [MaxLength(30)]
        public string LastName { get; set; }

        /// <summary>
        /// Is a salesperson active?
        /// </summary>
        [Indexed]
        public bool IsActive { get; set; }
        
        /// <summary>
        /// Is a staff member?
        /// </summary>
        public bool IsStaff { get; set; }
        
        public bool IsSuperuser { get; set; }
        
        /// <summary>
        /// Is blocked from logging in entirely?
        /// </summary>
        public bool Blocked { get; set; }

        /// <summary>
        /// Is sales manager?
        /// </summary>
        public bool IsManager { get; set; }

        /// <summary>
        /// Opts into receiving emails
        /// </summary>
        public bool ReceiveEmail { get; set; }
        
        /// <summary>
        /// When a user's last session
        /// </summary>
        public DateTime? LastLogin { get; set; }

        public DateTime DateJoined { get; set; }

        /// <summary>
        /// Date nullable field used for user's birthday
        /// </summary>
        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// User's choice for interface language
        /// </summary>
        [MaxLength(32)]
        public string LanguageCode { get; set; }

        /// <summary>
        /// The user's choice for default currency settings
        /// </summary>
        [MaxLength(3)]
        public string CurrencyCode { get; set; }
        
        /// <summary>
        /// The country that the user is located at.
        /// </summary>
        [MaxLength(2)]
        public string CountryCode { get; set; }
        
        [MaxLength(32)]
        public string PinCode { get; set; }

        /// <summary>
        /// Unique in SQLite, so inserting a second user with the same username fails with a
        /// constraint error.
        /// </summary>
        [Unique, MaxLength(30)]
        public string Username { get; set; }

        [MaxLength(128)]
        public string Key { get; set; }
        
        /// <summary>
        /// Concatenation turns a null name part into an empty string and Trim removes the leftover
        /// space: FirstName "Ann" with LastName null gives "Ann", and two empty parts give an empty
        /// string.
        /// </summary>
        [Ignore, JsonIgnore]
        public string FullName => (FirstName + " " + LastName).Trim();

        [Ignore, JsonIgnore]
        public string Token {
            get {
                // Joins username and key with a colon and Base64-encodes the UTF-8 bytes, the
                // format of HTTP Basic credentials: "ann:k1" becomes "YW5uOmsx".
                var credentials = $"{Username}:{Key}";
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            }
        }

        
        /// <summary>
        /// Ignored by SQLite but still serialized, so it travels in JSON without being stored.
        /// </summary>
        [Ignore]
        public bool HasDevices { get; set; }
        

        /*************************************************
         * Mapping
         *************************************************/
        [Ignore, JsonIgnore]
        [OneToMany("UserProfileId")]
        public List<Phone> Phones { get; set; } = new List<Phone>();
        
        
        /// <summary>
        /// Returns FullName, so a user without names prints as an empty string.
        /// </summary>
        public override string ToString() => FullName;

        
        /*************************************************
         * Query methods
         *************************************************/
        public static Task<List<User>> GetAll()
        {
            // Only users flagged active and not deleted are returned.
            using (var connection = IxnovikDatabase.GetAsyncConnection()) {
                return connection.Table<User>()
                    .Where(users => users.IsActive == true && users.WasDeleted == false)
                    .ToListAsync();
            }
        }

        public static Task<List<User>> GetExcept(List<User> exceptUsers)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.Table<User>()
                    .Where(user => user.WasDeleted == false && user.IsActive)
                    .ToListAsync();
            }
        }

        public async Task GetPhones()
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection()) {
                // Matches phones by this user's local Id and skips deleted ones; Phones keeps its
                // previous content until the awaited query completes, and is then replaced rather
                // than merged.
                var phones = await connection.Table<Phone>()
                    .Where(e => e.UserProfileId == Id && e.WasDeleted == false)
                    .ToListAsync();
                
                Phones = phones;
            }
        }
        
        /*************************************************
         * Callbacks
         *************************************************/
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Runs after a serializer that honours OnDeserialized fills the object; it only
            // reports and leaves the data as received.
            if (string.IsNullOrEmpty(PinCode) || string.IsNullOrEmpty(FullName))
            {
                // The record is converted to a dictionary and sent with the report, without
                // Key, PinCode and Token.
                var dictionary = this.ToDictionary<string>();
                dictionary.Remove(nameof(Key));
                dictionary.Remove(nameof(PinCode));
                dictionary.Remove(nameof(Token));
                ExceptionTracker.Track(new UserDataEmptyException(), dictionary);
            }
        }
    }
}
