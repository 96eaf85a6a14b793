/*
 * Stores a name and email address linked to an appointment, with the appointment's global id in
 * JSON and its local id used as the SQLite foreign key for the Appointment relation.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class AppointmentConfirmationEmail : AccountRelatedModel
    {
        protected override string RemoteAppName => "calendr";

        public string Name { get; set; }

        public string Email { get; set; }

        [JsonProperty("appointment")]
        public int? GlobalAppointmentId { get; set; }
        [ForeignKey(typeof(Appointment))]
        public int? AppointmentId { get; set; }
        [ManyToOne(nameof(AppointmentId))]
        [JsonIgnore]
        public Appointment Appointment { get; set; }
    }
}
