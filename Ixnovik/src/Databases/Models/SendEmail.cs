/*
 * Links an appointment, by remote id and by a local one-to-one foreign key, to an indexed
 * SendTime; the class holds only mapped columns and has no logic.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class SendEmail : AccountRelatedModel
    {
        protected override string RemoteAppName => "calendr";
        [JsonProperty("appointment")]
        public int? GlobalAppointmentId { get; set; }
        [ForeignKey(typeof(Appointment))]
        public int? AppointmentId { get; set; }
        [OneToOne("AppointmentId")]
        [JsonIgnore]
        public Appointment Appointment { get; set; }
        [Indexed]
        public DateTime SendTime { get; set; }
    }
}
