using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using Xamarin.Essentials;

namespace Ixnovik.Databases.Models
{
    /// <summary>
    /// A check-in at an office, with the device position and the matched address. An event stays
    /// open until EndTime is set.
    /// </summary>
    public class UserInOfficeEvent : AccountRelatedModel
    {
        protected override string RemoteAppName => "sales_fencing";


        // The time when the event started.
        public DateTime StartTime { get; set; }

        // The time when the event ended.
        public DateTime? EndTime { get; set; }
        
        // The remote user identifier for the event.
        [JsonProperty("user")]
        public int? GlobalUserId { get; set; }
        
        // The local user identifier for the event.
        [ForeignKey(typeof(User))]
        public int? UserId { get; set; }
        
        // The local user object for the event.
        [ManyToOne("UserId")]
        [JsonIgnore]
        public User User { get; set; }
        
        
        // The latitude of the check in event.
        public double? Latitude { get; set; }

        // The longitude of the check in event.
        public double? Longitude { get; set; }
        
        // The accuracy of the check in event.
        public double? Accuracy { get; set; }
        
        // The remote address identifier for the check in event.
        [JsonProperty("address")]
        public int? GlobalAddressId { get; set; }
        
        // The local address identifier for the check in event.
        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }
        
        // The local address object we have checked in to.
        [ManyToOne("AddressId")]
        [JsonIgnore]
        public Address Address { get; set; }
        

        #region Public methods
        /// <summary>
        /// Returns an event whose EndTime is still null, meaning it has not been ended yet.
        /// FirstAsync throws when there is none rather than returning null.
        /// </summary>
        public static Task<UserInOfficeEvent> GetLastEvent()
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
                return connection.Table<UserInOfficeEvent>().Where(officeEvent => officeEvent.EndTime == default(DateTime?)).FirstAsync();
        }

        /// <summary>
        /// The new event starts open with no EndTime, so GetLastEvent can find it until EndEvent
        /// runs. The location must not be null, and its coordinates and accuracy are copied as they
        /// are.
        /// </summary>
        public static async Task<UserInOfficeEvent> CreateEvent(User user, Location location, Address address)
        {
            var userInOfficeEvent = new UserInOfficeEvent();
            userInOfficeEvent.User = user;
            userInOfficeEvent.StartTime = DateTime.Now;
            userInOfficeEvent.Accuracy = location.Accuracy;
            userInOfficeEvent.Latitude = location.Latitude;
            userInOfficeEvent.Longitude = location.Longitude;
            userInOfficeEvent.Address = address;
            await userInOfficeEvent.Save(false, false);
            return userInOfficeEvent;
        }
            
        /// <summary>
        /// Being async void, this returns to the caller before Save completes. Callers cannot await
        /// it or catch exceptions from Save.
        /// </summary>
        public static async void EndEvent(UserInOfficeEvent userInOffice) {
            userInOffice.EndTime = DateTime.Now;
            await userInOffice.Save(syncCreate: true);
        }
        #endregion
    }
}
