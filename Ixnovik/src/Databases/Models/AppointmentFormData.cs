/*
 * Links an appointment to a custom form data record and keeps a one-character status, a reason and
 * approval, refusal and review times. Lookups go through an async connection from IxnovikDatabase.
 * GetRefused compiles a SqlKata query for the current user's refused entries, then loads each
 * entry's relations through GetDetails, which in turn loads the appointment's own details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SqlKata;
using SqlKata.Compilers;
using static Ixnovik.Databases.Models.BaseModel;

namespace Ixnovik.Databases.Models
{
    public class AppointmentFormData : AccountRelatedModel
    {
        protected override string RemoteAppName => "calendr";

        [Indexed]
        [MaxLength(1)]
        public string Status { get; set; }

        [JsonProperty("appointment")]
        public int? GlobalAppointmentId { get; set; }
        [ForeignKey(typeof(Appointment))]
        public int? AppointmentId { get; set; }
        [ManyToOne(nameof(AppointmentId))]
        [JsonIgnore]
        public Appointment Appointment { get; set; }

        [JsonProperty("form_data")]
        public int? GlobalFormDataId { get; set; }
        [ForeignKey(typeof(CustomFormData))]
        public int? FormDataId { get; set; }
        [ManyToOne(nameof(FormDataId))]
        [JsonIgnore]
        public CustomFormData FormData { get; set; }

        public string Reason { get; set; }

        public DateTime? ApprovalTime { get; set; }
        public DateTime? RefusedTime { get; set; }
        public DateTime? ReviewedTime { get; set; }

        /// <summary>
        /// Returns the first non-deleted row that points at the given form data id, or null when
        /// there is none.
        /// </summary>
        public static async Task<AppointmentFormData> GetByCustomFormDataId(int customFormDataId)
        {
            AppointmentFormData obj = null;

            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                obj = await connection.Table<AppointmentFormData>()
                    .Where(e => e.FormDataId == customFormDataId && e.WasDeleted == false)
                    .FirstOrDefaultAsync();
            }

            return obj;
        }

        /// <summary>
        /// Skips loading while the record is being created. It fills Appointment and FormData only
        /// when they are null, then calls Appointment.GetDetails, so the visit, schedulings and
        /// address are loaded as well.
        /// </summary>
        public async Task GetDetails()
        {
            // Avoid some null exceptions
            if (IsCreating)
            {
                return;
            }

            // Non collections
            if (Appointment == null) await Db.GetChild<AppointmentFormData>(this, nameof(Appointment));
            if (FormData == null) await Db.GetChild<AppointmentFormData>(this, nameof(FormData));

            if (Appointment != null)
            {
                await Appointment.GetDetails();
            }
        }

        public static async Task<List<AppointmentFormData>> GetRefused()
        {
            var results = new List<AppointmentFormData>();

            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                var result = GetRefusedResult();
                results = (await conn.Query<AppointmentFormData>(result.RawSql, result.Bindings.ToArray())).Cast<AppointmentFormData>().ToList();
            }

            // Each entry's details are loaded in turn before the list is returned.
            foreach (var data in results)
            {
                await data.GetDetails();
            }

            return results;
        }

        /// <summary>
        /// Selects non-deleted rows with status 'R' whose appointment belongs to the current user
        /// and is itself not deleted; the user filter sits in the IN subquery over Appointment ids.
        /// </summary>
        private static SqlResult GetRefusedResult()
        {
            var appointmentIds = ToQuery<Appointment>()
                .Select("Appointment.Id")
                .Where("Appointment.PersonId", "=", AppConfig.User.Id)
                .WhereFalse("Appointment.WasDeleted");

            var query = new Query("AppointmentFormData")
                .Where("Status", "=", "R")
                .WhereFalse("WasDeleted")
                .WhereIn("AppointmentId", appointmentIds);

            var compiler = new SqliteCompiler();
            return compiler.Compile(query);
        }
    }
}
