/*
 * Models a visit suggestion offered to a user for a company address, which stays open until an
 * acceptance, refusal or expiration date is set. Accept turns it into a saved appointment, a
 * one-hour scheduling and a visit, then stamps AcceptanceDate; Refuse stamps RefusalDate.
 * Acceptables and GetMatching look up open suggestions, and GetDetails loads the company and
 * address that Accept needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik;
using Ixnovik.Localization;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SqlKata.Compilers;

namespace Ixnovik.Databases.Models
{
    public class Suggestion : AccountRelatedModel
    {
        protected override string RemoteAppName => "suggestions";
        [JsonProperty("suggested_to")]
        public int? GlobalSuggestedToId { get; set; }
        [ForeignKey(typeof(User))]
        public int? SuggestedToId { get; set; }
        [ManyToOne("SuggestedToId")]
        [JsonIgnore]
        public User SuggestedTo { get; set; }
        public DateTime SuggestionDate { get; set; }
        public DateTime? AcceptanceDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? RefusalDate { get; set; }

        [JsonProperty("company")]
        public int? GlobalCompanyId { get; set; }
        [ForeignKey(typeof(Company))]
        public int? CompanyId { get; set; }
        [ManyToOne("CompanyId")]
        [JsonIgnore]
        public Company Company { get; set; }

        [JsonProperty("address")]
        public int? GlobalAddressId { get; set; }
        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }
        [ManyToOne("AddressId")]
        [JsonIgnore]
        public Address Address { get; set; }

        /// <summary>
        /// Appointments created from this suggestion point back to it through OriginSuggestionId.
        /// </summary>
        [OneToMany("OriginSuggestionId")]
        [JsonIgnore]
        public List<Appointment> Appointments { get; set; }

        public string SuggestionName => string.Format("Sugestão {0}", Id);
        /// <summary>
        /// appointment.Visit must be loaded, because its AddressId is read while the query is
        /// built. A suggestion matches only when all three dates are null, and FirstAsync fails the
        /// task when nothing matches.
        /// </summary>
        public static Task<Suggestion> GetMatching(Appointment appointment)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.Table<Suggestion>().Where(suggestions => // nao apagados
                                                                    suggestions.WasDeleted == false
                                                                    // mesmo usuario
                                                                    && suggestions.SuggestedToId == appointment.PersonId
                                                                    // mesma empresa
                                                                    && suggestions.CompanyId == appointment.CompanyId
                                                                    // mesmo address
                                                                    && suggestions.AddressId == appointment.Visit.AddressId
                                                                    // nao foram aceitas
                                                                    && suggestions.AcceptanceDate == default(DateTime?)
                                                                    // nao foram recusadas
                                                                    && suggestions.RefusalDate == default(DateTime?)
                                                                    // ainda nao expirou
                                                                    && suggestions.ExpirationDate == default(DateTime?)
                ).FirstAsync();
            }
        }

        /// <summary>
        /// Address must be loaded, for example by GetDetails, because Address.Id is read. The
        /// appointment is saved first so its Id can link the scheduling and the visit.
        /// AcceptanceDate is set and saved last, so a failure in any earlier step leaves the
        /// suggestion open.
        /// </summary>
        public async Task<Appointment> Accept(string name, DateTime startTime, CustomForm form)
        {
            var appointment = new Appointment();
            appointment.CompanyId = CompanyId;
            appointment.Name = name;
            appointment.CreatedById = SuggestedToId;
            appointment.PersonId = SuggestedToId;
            appointment.Status = "T";
            appointment.OriginSuggestionId = Id;
            await appointment.Save();
            var scheduling = new Scheduling();
            scheduling.AppointmentId = appointment.Id;
            scheduling.Beginning = startTime;
            // Fixed one-hour slot: a start of 14:00 ends at 15:00, which Scheduling.Duration maps
            // back to 1 hour.
            scheduling.End = startTime.AddMinutes(60);
            scheduling.Scheduler = AppConfig.User;
            await scheduling.Save();
            var visit = new Visit();
            visit.AppointmentId = appointment.Id;
            visit.AddressId = Address.Id;
            visit.SchedulingStart = scheduling.Beginning;
            visit.SchedulingEnd = scheduling.End;
            if (form != null)
            {
                visit.FormId = form.Id;
            }
            appointment.Visit = visit;
            await visit.Save();
            AcceptanceDate = DateTime.Now;
            await Save();
            return appointment;
        }

        /// <summary>
        /// Once RefusalDate is saved, neither GetMatching nor Acceptables returns this suggestion.
        /// </summary>
        public async Task Refuse()
        {
            RefusalDate = DateTime.Now;
            await Save();
        }

        /// <summary>
        /// Builds the query with SqlKata and compiles it to SQLite SQL plus bindings. It keeps the
        /// current user's non-deleted, still-open suggestions dated from midnight today through
        /// midnight tomorrow, inclusive at both ends, and the inner join drops suggestions without
        /// a Company row.
        /// </summary>
        public static async Task<IEnumerable> Acceptables()
        {
            var today = DateTime.Now.Date;
            // Correlated subquery listing the companies where the suggested person already has a
            // non-deleted appointment with status T, the status Accept assigns. Accepting one
            // suggestion therefore also hides that person's other open suggestions for the same
            // company.
            var companyAppointmentsSubQueryBuilder = BaseModel.ToQuery<Appointment>().Select("CompanyId").WhereFalse("WasDeleted").Where("Status", "T").WhereColumns("PersonId", "=", "Suggestion.SuggestedToId");
            var queryBuilder = BaseModel.ToQuery<Suggestion>()
                .Select("Suggestion.*")
                .Join("Company", join => join.On("Suggestion.CompanyId", "Company.Id"))
                .WhereFalse("Suggestion.WasDeleted")
                .WhereBetween("SuggestionDate", today, today.AddDays(1))
                .Where("SuggestedToId", AppConfig.User.Id)
                .WhereNull("AcceptanceDate")
                .WhereNull("RefusalDate")
                .WhereNull("ExpirationDate")
                .WhereNotIn("CompanyId", companyAppointmentsSubQueryBuilder);
            var query = new SqliteCompiler().Compile(queryBuilder);
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                return await conn.Query<Suggestion>(query.RawSql, query.Bindings.ToArray());
            }
        }

        /// <summary>
        /// Address.Locations is loaded only when Address is fetched here; an Address that was
        /// already set keeps whatever Locations it had.
        /// </summary>
        public async Task GetDetails()
        {
            if (Company == null)
            {
                await Db.GetChild(this, "Company");
            }
            if (Address == null)
            {
                await Db.GetChild(this, "Address");
                if (Address != null)
                {
                    await Db.GetChild(Address, "Locations");
                }
            }
        }
    }
}
