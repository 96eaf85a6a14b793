/*
 * Represents a text note that points at one of an appointment, an opportunity or a company. Each
 * link is kept as a server-side id for JSON and a local foreign key for SQLite. ObjectId,
 * GlobalObjectId and ContentType give one generic view over these three pairs: the getters pick
 * the first set field in appointment, opportunity, company order, and the setters use ContentType
 * to choose which field to write. GetFor loads the undeleted notes of a given object, newest
 * first.
 */
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Extensions;
using Ixnovik.ViewModels;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models {
    public class Note : GenericModel {
        protected override string RemoteAppName { get { return "notes"; } }
        public string Value { get; set; }

        [JsonProperty("author")]
        public int? GlobalAuthorId { get; set; }
        [ForeignKey(typeof(User))]
        public int? AuthorId { get; set; }
        [ManyToOne("AuthorId")]
        [JsonIgnore]
        public User Author { get; set; }

        [JsonProperty("company")]
        public int? GlobalCompanyId { get; set; }
        [ForeignKey(typeof(Company))]
        public int? CompanyId { get; set; }
        [ManyToOne("CompanyId")]
        [JsonIgnore]
        public Company Company { get; set; }

        [JsonProperty("opportunity")]
        public int? GlobalOpportunityId { get; set; }
        [ForeignKey(typeof(Opportunity))]
        public int? OpportunityId { get; set; }
        [ManyToOne("OpportunityId")]
        [JsonIgnore]
        public Opportunity Opportunity { get; set; }

        [JsonProperty("appointment")]
        public int? GlobalAppointmentId { get; set; }
        [ForeignKey(typeof(Appointment))]
        public int? AppointmentId { get; set; }
        [OneToOne("AppointmentId")]
        [JsonIgnore]
        public Appointment Appointment { get; set; }

        [SQLite.Ignore, JsonIgnore]
        public override int? ObjectId
        {
            get
            {
                // Precedence is appointment, then opportunity, then company; if several ids are
                // set, only the first one counts.
                return AppointmentId ?? OpportunityId ?? CompanyId;
            }
            set
            {
                // Depends on ContentType already being known. An unmatched or null content type
                // leaves all three ids unchanged.
                switch (ContentType)
                {
                    case "calendr.appointment":
                        AppointmentId = value;
                        break;
                    case "crm.opportunity":
                        OpportunityId = value;
                        break;
                    case "crm.company":
                        CompanyId = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Order 1 puts this after ContentType (Order 0) in serialized JSON. A payload read back in
        /// that order therefore has its content type set before this setter routes the id.
        /// </summary>
        [SQLite.Ignore]
        [JsonProperty(Order = 1)]
        public override int? GlobalObjectId
        {
            get
            {
                return GlobalAppointmentId ?? GlobalOpportunityId ?? GlobalCompanyId;
            }
            set
            {
                switch(ContentType)
                {
                    case "calendr.appointment":
                        GlobalAppointmentId = value;
                        break;
                    case "crm.opportunity":
                        GlobalOpportunityId = value;
                        break;
                    case "crm.company":
                        GlobalCompanyId = value;
                        break;
                }
            }
        }

        private string contentType;
        [SQLite.Ignore]
        [JsonProperty(Order = 0)]
        public override string ContentType {
            get {
                // A set local id overrides whatever was assigned, and the result is cached in
                // contentType. With no local id, the last assigned value is returned, which lets
                // the setters route ids before any id exists.
                if (AppointmentId != null)
                    contentType = "calendr.appointment";
                else if(OpportunityId != null)
                    contentType = "crm.opportunity";
                else if(CompanyId != null)
                    contentType = "crm.company";

                return contentType;
            }
            set {
                contentType = value;
            }
        }

        /// <summary>
        /// Returns a completed task holding null for a null object. Otherwise it filters out
        /// deleted notes, narrows by OpportunityId or CompanyId when the object is one of those
        /// types, and orders by ModificationTimestamp descending.
        /// </summary>
        public static Task<IEnumerable> GetFor(IDbModel contentObject) {
            if (contentObject == null)
                return Task.FromResult((IEnumerable)null);
            using (var db = IxnovikDatabase.GetAsyncConnection()){
                var q = db.Table<Note>().Where(item => item.WasDeleted == false);
                if (contentObject is Opportunity) {
                    q = q.Where(item => item.OpportunityId == contentObject.Id);
                } else if (contentObject is Company) {
                    q = q.Where(item => item.CompanyId == contentObject.Id);
                }
                q = q.OrderByDescending(item => item.ModificationTimestamp);
                return q.ToListAsync().ToEnumerable();
            }
        }
    }
}
