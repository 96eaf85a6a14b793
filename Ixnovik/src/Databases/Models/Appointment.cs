using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SqlKata;
using SqlKata.Compilers;
using static Ixnovik.Databases.Models.BaseModel;
using Ixnovik.Helpers;
using Ixnovik.Extensions;

namespace Ixnovik.Databases.Models
{
    public class Appointment : AccountRelatedModel
    {
        /// <summary>
        /// Longest visit End accepts; a longer measured span is cut back to FIX_DURATION.
        /// </summary>
        public static readonly TimeSpan MAX_DURATION = TimeSpan.FromHours(24);
        /// <summary>
        /// Visit length End uses when the start time was never set or the span exceeds
        /// MAX_DURATION.
        /// </summary>
        public static readonly TimeSpan FIX_DURATION = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Minutes on either side of now that the static IsOnTime accepts for the last scheduling's
        /// beginning, so the window is 60 minutes wide.
        /// </summary>
        private const int LATE_TOLERANCE = 30;

        /// <summary>
        /// Width used by the instance IsOnTime on both sides of now, giving a 30-minute window.
        /// </summary>
        private static readonly TimeSpan BEFORE_START_THRESHOLD = TimeSpan.FromMinutes(15);
        private static readonly TimeSpan AFTER_START_THRESHOLD = TimeSpan.FromMinutes(10);

        protected override string RemoteAppName => "calendr";

        /// <summary>
        /// Selects the ids of appointments that are queued in PublishingMessagesQueue, either
        /// themselves or through a joined scheduling, visit, phone call or email. The LEFT JOINs
        /// keep appointments that lack some of those child rows.
        /// </summary>
        public static string AwaitingAppointmentsQuery = @"
			SELECT A.Id

			FROM Appointment A
			LEFT JOIN Scheduling S
			ON S.AppointmentId = A.Id
			LEFT JOIN Visit V
			ON V.AppointmentId = A.Id
			LEFT JOIN PhoneCall P
			ON P.AppointmentId = A.Id
			LEFT JOIN SendEmail E
			ON E.AppointmentId = A.Id

			WHERE A.Id IN (SELECT ObjectId FROM PublishingMessagesQueue WHERE ObjectClassName = 'Appointment')
			OR S.Id IN (SELECT ObjectId FROM PublishingMessagesQueue WHERE ObjectClassName = 'Scheduling')
			OR V.Id IN (SELECT ObjectId FROM PublishingMessagesQueue WHERE ObjectClassName = 'Visit')
			OR P.Id IN (SELECT ObjectId FROM PublishingMessagesQueue WHERE ObjectClassName = 'PhoneCall')
			OR E.Id IN (SELECT ObjectId FROM PublishingMessagesQueue WHERE ObjectClassName = 'SendEmail')
			";
        /// <summary>
        /// List view for one global person id, limited to statuses 'T', 'P' and 'R'. A row
        /// qualifies if it has a visit with a scheduling, or a phone call, or an email. SQLite uses
        /// the first row of the scalar subquery, so StartTime comes from the most recently modified
        /// scheduling, and rows are ordered by it. The INNER JOIN drops appointments without a
        /// matching company.
        /// </summary>
        public static string AppointmentsListViewQuery = @"
			SELECT A.*, 
				C.BrandName AS CompanyName,
				S.Beginning AS StartTime
			
			FROM Appointment A

			LEFT JOIN Scheduling S
			ON S.AppointmentId = A.Id
			AND S.Id = (SELECT Id FROM Scheduling where AppointmentId = A.Id order by ModificationTimestamp desc)

			LEFT JOIN Visit V
			ON V.AppointmentId = A.Id
			LEFT JOIN PhoneCall P
			ON P.AppointmentId = A.Id
			LEFT JOIN SendEmail E
			ON E.AppointmentId = A.Id

			INNER JOIN Company C
			ON C.Id = A.CompanyId

			WHERE A.GlobalPersonId = ?
			AND A.GlobalPersonId != 0 AND A.GlobalPersonId IS NOT NULL -- keep this
			AND A.Status IN ('T', 'P', 'R')
			AND (
                (V.Id IS NOT NULL AND S.Id IS NOT NULL)
                OR P.Id IS NOT NULL
                OR E.Id IS NOT NULL
                )

			ORDER BY StartTime
		";

        /// <summary>
        /// Returns at most one 'P' appointment for the bound local person id that has a visit,
        /// phone call or email; GetCurrentAppointment binds the current user's id.
        /// </summary>
        private static string CurrentAppointmentQuery = @"
			SELECT A.*
			FROM Appointment A

			LEFT JOIN Visit V
			ON V.AppointmentId = A.Id
			LEFT JOIN PhoneCall P
			ON P.AppointmentId = A.Id
			LEFT JOIN SendEmail E
			ON E.AppointmentId = A.Id

			WHERE A.Status = 'P' 
			AND A.PersonId = ?
			AND A.PersonId != 0 AND A.PersonId IS NOT NULL -- keep this
			AND (V.Id IS NOT NULL OR P.Id IS NOT NULL OR E.Id IS NOT NULL)

			LIMIT 1
		";

        /// <summary>
        /// Adds up EndTime minus StartTime over visits of 'D' appointments, counting only visits
        /// with a positive span; COALESCE turns the no-rows case into 0 instead of NULL.
        /// </summary>
        private static string TotalVisitsDurationQuery = @"
            SELECT COALESCE(SUM(V.EndTime - V.StartTime), 0)
            FROM Appointment A, Visit V
            WHERE A.PersonId = ?
            AND A.Status = 'D'
            AND V.AppointmentId = A.Id
            AND V.EndTime > V.StartTime
        ";

        public Appointment()
        {
            // Appointments are pending by default!
            Status = "T";
        }

        [MaxLength(128)]
        public string Name { get; set; }

        /// <summary>
        /// Each relation comes in pairs: the Global* id is the one carried in JSON, and the local
        /// id is the SQLite foreign key that GetChild follows to fill the ignored navigation
        /// property.
        /// </summary>
        [JsonProperty("person")]
        public int? GlobalPersonId { get; set; }
        [ForeignKey(typeof(User))]
        public int? PersonId { get; set; }
        [ManyToOne(nameof(PersonId))]
        [JsonIgnore]
        public User Person { get; set; }

        public string AppointmentType { get; set; }

        /// <summary>
        /// One-character status code set by the lifecycle methods: 'T' on construction, 'P' by
        /// Start, 'R' by End, 'D' by Finish and 'C' by Cancel.
        /// </summary>
        [Indexed]
        [MaxLength(1)]
        public string Status { get; set; }

        [JsonProperty("company")]
        public int? GlobalCompanyId { get; set; }
        [ForeignKey(typeof(Company))]
        public int? CompanyId { get; set; }
        [ManyToOne(nameof(CompanyId))]
        [JsonIgnore]
        public Company Company { get; set; }

        [JsonProperty("origin_suggestion")]
        public int? GlobalOriginSuggestionId { get; set; }
        [ForeignKey(typeof(Suggestion))]
        public int? OriginSuggestionId { get; set; }
        [ManyToOne(nameof(OriginSuggestionId))]
        [JsonIgnore]
        public Suggestion OriginSuggestion { get; set; }

        /// <summary>
        /// True while OriginSuggestionId is set; Start clears it when the suggestion's date is not
        /// today.
        /// </summary>
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsSuggestionMode => OriginSuggestionId != null;

        [JsonProperty("contact")]
        public int? GlobalContactId { get; set; }
        [ForeignKey(typeof(Contact))]
        public int? ContactId { get; set; }
        [ManyToOne(nameof(ContactId))]
        [JsonIgnore]
        public Contact Contact { get; set; }

        [JsonProperty("opportunity")]
        public int? GlobalOpportunityId { get; set; }
        [ForeignKey(typeof(Opportunity))]
        public int? OpportunityId { get; set; }
        [ManyToOne(nameof(OpportunityId))]
        [JsonIgnore]
        public Opportunity Opportunity { get; set; }

        [JsonProperty("created_by")]
        public int? GlobalCreatedById { get; set; }
        [ForeignKey(typeof(User))]
        public int? CreatedById { get; set; }
        [ManyToOne(nameof(CreatedById))]
        [JsonIgnore]
        public User CreatedBy { get; set; }

        /// <summary>
        /// Starts with one blank Scheduling, so a new appointment already has a BeginningScheduling
        /// and passes the Count &gt; 0 check in IsComplete.
        /// </summary>
        [OneToMany("AppointmentId", null)]
        [JsonIgnore]
        public List<Scheduling> Schedulings { get; set; } = new List<Scheduling>
        {
            new Scheduling()
        };

        [OneToOne("AppointmentId", null)]
        [JsonIgnore]
        public PhoneCall PhoneCall { get; set; }

        [OneToOne("AppointmentId", null)]
        [JsonIgnore]
        public SendEmail SendEmail { get; set; }

        [OneToOne("AppointmentId", null)]
        [JsonIgnore]
        public Visit Visit { get; set; }

        [OneToOne("AppointmentId", null)]
        [JsonIgnore]
        public Note Note { get; set; }

        /// <summary>
        /// The last entry in list order, or null when the list is null or empty.
        /// </summary>
        [JsonIgnore]
        public Scheduling BeginningScheduling
        {
            get
            {
                if (Schedulings != null)
                {
                    return Schedulings.LastOrDefault();
                }
                return null;
            }
        }

        /// <summary>
        /// Shows the day and month when the beginning falls on a later date than today, and the
        /// time otherwise, including for past dates. For example, 09:30 today gives "09:30", while
        /// 09:30 three days ahead gives its "dd/MM" form.
        /// </summary>
        [JsonIgnore]
        public string BeginningSchedulingString
        {
            get
            {
                var beginningScheduling = this.BeginningScheduling;
                if (beginningScheduling == null)
                {
                    return null;
                }

                var now = DateTime.Now;
                if (DateTime.Compare(beginningScheduling.Beginning.Date, now.Date) > 0)
                {
                    return $"{beginningScheduling.Beginning:dd/MM}";
                }

                return $"{beginningScheduling.Beginning:HH:mm}";
            }
        }

        /// <summary>
        /// Filled by column name when a BaseQuery result maps Visit.SchedulingStart onto
        /// Appointment.
        /// </summary>
        [JsonIgnore]
        public DateTime? SchedulingStart
        {
            get;
            set;
        }

        /// <summary>
        /// Null when the visit or its address is not loaded.
        /// </summary>
        [JsonIgnore]
        public Location Location
        {
            get
            {
                return Visit?.Address?.MainLocation;
            }
        }

        /// <summary>
        /// With no Company loaded, the result ends in " - " followed by nothing.
        /// </summary>
        public override string ToString()
        {
            return Name + " - " + Company?.BrandName;
        }

        /// <summary>
        /// Checks whether the last scheduling begins within 15 minutes either side of now. At
        /// 10:00, a beginning of 10:12 passes and one of 10:20 does not.
        /// </summary>
        public bool IsOnTime()
        {
            var beginningScheduling = BeginningScheduling;
            if (beginningScheduling == null)
            {
                return false;
            }

            var beginning = beginningScheduling.Beginning;
            var start = DateTime.Now.Subtract(BEFORE_START_THRESHOLD);
            var end = DateTime.Now.Add(BEFORE_START_THRESHOLD);
            return beginning.IsBetween(start, end);
        }

        /// <summary>
        /// True once the current time is past the beginning of the last scheduling.
        /// </summary>
        public bool IsLate()
        {
            var ending = Schedulings?.LastOrDefault();
            return ending != null
                && DateTime.Now > ending.Beginning;
        }

        /// <summary>
        /// Needs at least one scheduling plus a visit, email or phone call already set on the
        /// instance; nothing is loaded here.
        /// </summary>
        public bool IsComplete()
        {
            return Schedulings != null
                && Schedulings.Count > 0
                && (Visit != null || SendEmail != null || PhoneCall != null);
        }

        /// <summary>
        /// Loads single relations only when they are still null. Schedulings is always reloaded,
        /// because its initial placeholder entry means a null check could not tell whether it was
        /// loaded. Visit children are fetched only after Visit itself, so that they have a parent
        /// to attach to.
        /// </summary>
        public async Task GetDetails()
        {
            // Avoid some null exceptions
            if (IsCreating)
            {
                return;
            }

            // Non collections
            if (Person == null) await Db.GetChild<Appointment>(this, nameof(Person));
            if (Company == null) await Db.GetChild<Appointment>(this, nameof(Company));
            if (Contact == null) await Db.GetChild<Appointment>(this, nameof(Contact));
            if (Visit == null) await Db.GetChild<Appointment>(this, nameof(Visit));

            // Collections
            await Db.GetChild<Appointment>(this, nameof(Schedulings));

            if (Visit != null)
            {
                if (Visit.Form == null) await Db.GetChild<Visit>(this.Visit, nameof(Visit.Form));
                if (Visit.Address == null) await Db.GetChild<Visit>(this.Visit, nameof(Visit.Address));
                // Locations can be fetched only after Address has been loaded in the previous
                // step.
                if (Visit.Address != null && Visit.Address.Locations == null) await Db.GetChild<Address>(this.Visit.Address, nameof(Visit.Address.Locations));
            }
        }

        /// <summary>
        /// Fetches the note whose AppointmentId matches this Id, only if none is set yet.
        /// </summary>
        public async Task GetNote()
        {
            if (Note != null)
            {
                return;
            }

            try
            {
                Note = await Db.Get<Note>(item => item.AppointmentId == Id);
            }
            catch (InvalidOperationException ex)
            {
                ExceptionTracker.Track(ex);
            }
            finally
            {
                // Runs on success, on a tracked InvalidOperationException and on any other
                // exception, so Note is never left null; a fresh Note is used when nothing was
                // found.
                Note = Note ?? new Note();
            }
        }

        /// <summary>
        /// Marks the appointment 'P' and stamps the visit start. It then settles the origin
        /// suggestion, saves the appointment, and only after that records the start coordinates and
        /// saves the Visit. Visit must be non-null.
        /// </summary>
        public async Task Start(double? latitude = null, double? longitude = null, bool manuallyStarted = true)
        {
            Status = "P";
            Visit.StartTime = DateTime.Now;

            if (OriginSuggestion != null)
            {
                // A suggestion dated today is stamped as accepted and saved; any other date
                // detaches it, so IsSuggestionMode becomes false.
                if (OriginSuggestion.SuggestionDate.Date == DateTime.Today)
                {
                    OriginSuggestion.AcceptanceDate = DateTime.Now;
                    await OriginSuggestion.Save(true, false);
                }
                else
                {
                    OriginSuggestion = null;
                    OriginSuggestionId = null;
                }
            }

            await Save(true, false);

            Visit.StartLatitude = latitude;
            Visit.StartLongitude = longitude;
            Visit.ManuallyStarted = manuallyStarted;
            await Visit.Save(true, false);
        }

        /// <summary>
        /// Marks the appointment 'C' and sets both visit times to the current moment, which gives a
        /// visit of about zero length, then saves the appointment and then the Visit.
        /// </summary>
        public async Task Cancel()
        {
            Status = "C";
            Visit.StartTime = DateTime.Now;
            Visit.EndTime = DateTime.Now;
            await Save(true, false);
            await Visit.Save(true, false);
        }

        /// <summary>
        /// Marks the appointment 'R', stamps the visit end and corrects the span with FIX_DURATION
        /// before saving the appointment and then the Visit.
        /// </summary>
        public async Task End(double? latitude = null, double? longitude = null, bool? manuallyStopped = true)
        {
            Status = "R";

            Visit.EndTime = DateTime.Now;

            // A start left at DateTime.MinValue means Start never ran, so the start is placed 15
            // minutes before the end.
            if (Visit.StartTime == DateTime.MinValue)
            {
                Visit.StartTime = Visit.EndTime - FIX_DURATION;
            }
            else
            {
                var result = Visit.EndTime - Visit.StartTime;

                // For example, a start at 08:00 one day and an end at 09:00 the next day gives 25
                // hours, which is over 24, so the end becomes 08:15 on the start day.
                if (result > MAX_DURATION)
                {
                    Visit.EndTime = Visit.StartTime + FIX_DURATION;
                }
            }

            // Sets the back-reference on the visit before both saves.
            Visit.Appointment = this;
            Visit.EndLatitude = latitude;
            Visit.EndLongitude = longitude;
            Visit.ManuallyStopped = manuallyStopped;

            await Save(true, false);
            await Visit.Save(true, false);
        }

        /// <summary>
        /// Only the status changes to 'D'; the Visit is not touched.
        /// </summary>
        public async Task Finish()
        {
            Status = "D";
            await Save(true, false);
        }

        /// <summary>
        /// Every 'T', 'P' or 'R' appointment of the current user that has a company and a visit,
        /// ordered by visit scheduling start.
        /// </summary>
        public static async Task<IEnumerable> All()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                var query = TodoQuery();
                var compiler = new SqliteCompiler();
                var result = compiler.Compile(query);

                return await conn.Query<Appointment>(result.RawSql, result.Bindings.ToArray());
            }
        }

        /// <summary>
        /// Like All, but keeps only visits scheduled up to midnight at the end of today, past days
        /// included.
        /// </summary>
        public static async Task<IEnumerable> Pending()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                var query = TodoQuery()
                    .Where("Visit.SchedulingStart", "<=", DateTime.Now.Date.AddDays(1));
                var compiler = new SqliteCompiler();
                var result = compiler.Compile(query);

                return await conn.Query<Appointment>(result.RawSql, result.Bindings.ToArray());
            }
        }

        /// <summary>
        /// Today's 'T' and 'P' appointments whose visit address has at least one Location row.
        /// WhereBetween is inclusive, running from today's midnight to the next midnight.
        /// </summary>
        public static async Task<IEnumerable> ForGeofence()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                var locationsQuery = ToQuery<Location>();

                var appointmentsQuery = TodoQuery()
                    .WhereNot("Status", "R")
                    .WhereBetween("Visit.SchedulingStart", DateTime.Now.Date, DateTime.Now.Date.AddDays(1))
                    .WhereIn("Visit.AddressId", locationsQuery.Select("AddressId"));

                var compiler = new SqliteCompiler();
                var result = compiler.Compile(appointmentsQuery);

                return await conn.Query<Appointment>(result.RawSql, result.Bindings.ToArray());
            }
        }

        /// <summary>
        /// Shared base for the list queries. It selects appointment columns plus
        /// Visit.SchedulingStart and filters on the current user's PersonId. The INNER JOINs on
        /// Company and Visit drop appointments without either, while the LEFT JOINs on PhoneCall
        /// and SendEmail filter nothing.
        /// </summary>
        private static Query BaseQuery()
        {
            string idColumn = "Appointment.Id";

            return ToQuery<Appointment>()
                .Select("Appointment.*")
                .Select("Visit.SchedulingStart")
                .LeftJoin("PhoneCall", join => join.On("PhoneCall.AppointmentId", idColumn, "="))
                .LeftJoin("SendEmail", join => join.On("SendEmail.AppointmentId", idColumn, "="))
                .Join("Company", join => join.On("Company.Id", "CompanyId", "="), "inner join")
                .Join("Visit", join => join.On("Visit.AppointmentId", idColumn, "="), "inner join")
                .Where("PersonId", AppConfig.User.Id);
        }

        /// <summary>
        /// Adds the 'T', 'P' and 'R' status filter and orders by visit scheduling start.
        /// </summary>
        private static Query TodoQuery()
        {
            return BaseQuery()
                .WhereIn("Status", new[] { "T", "P", "R" })
                .OrderBy("Visit.SchedulingStart");
        }

        /// <summary>
        /// Selects the current user's 'D' appointments that still have an entry in OutgoingQueue,
        /// either for the appointment itself or for a joined scheduling or visit.
        /// </summary>
        public static async Task<IEnumerable> DonePending()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                var query = BaseQuery()
                    .Join("Scheduling", join => join.On("Scheduling.AppointmentId", "Appointment.Id", "="), "inner join");

                var appointmentSubquery = new Query("OutgoingQueue")
                    .Select("ObjectId")
                    .Where("ObjectClassName", "=", "Appointment");

                var schedulingSubquery = new Query("OutgoingQueue")
                    .Select("ObjectId")
                    .Where("ObjectClassName", "=", "Scheduling");

                var visitSubquery = new Query("OutgoingQueue")
                    .Select("ObjectId")
                    .Where("ObjectClassName", "=", "Visit");

                // The nested Where puts the three OR conditions in parentheses, so they cannot
                // bypass the status and PersonId filters.
                query.Where("Status", "=", "D")
                    .Where(q =>
                    {
                        return q.WhereIn("Appointment.Id", appointmentSubquery)
                            .OrWhereIn("Scheduling.Id", schedulingSubquery)
                            .OrWhereIn("Visit.Id", visitSubquery);
                    });

                var compiler = new SqliteCompiler();
                var result = compiler.Compile(query);

                return await conn.Query<Appointment>(result.RawSql, result.Bindings.ToArray());
            }
        }

        /// <summary>
        /// True when GetCurrentAppointment finds a row.
        /// </summary>
        public static async Task<bool> HasInProgress()
        {
            var obj = await GetCurrentAppointment();
            return obj != null;
        }

        /// <summary>
        /// Runs CurrentAppointmentQuery for the current user and casts the single row found, or
        /// null when there is none, to Appointment.
        /// </summary>
        public static async Task<Appointment> GetCurrentAppointment()
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return (Appointment)await connection.FindWithQuery(typeof(Appointment), CurrentAppointmentQuery, AppConfig.User.Id);
            }
        }

        /// <summary>
        /// Checks that the last scheduling begins within 30 minutes either side of now, bounds
        /// included. At 10:00, 09:30 and 10:30 both pass. Schedulings must not be null.
        /// </summary>
        public static bool IsOnTime(Appointment appointment)
        {
            var last = appointment.Schedulings.LastOrDefault();
            var start = DateTime.Now.AddMinutes(-LATE_TOLERANCE);
            var end = DateTime.Now.AddMinutes(LATE_TOLERANCE);

            return last != null
                && last.Beginning >= start
                && last.Beginning <= end;
        }

        /// <summary>
        /// Counts 'D' appointments of the user whose visit started strictly after the week start
        /// that StartOfWeek gives for today, with Sunday as the first day.
        /// </summary>
        public static Task<int> DoneAppointmentsInWeekCount(User user)
        {
            string query = @"
			    SELECT COUNT(A.Id)
			    FROM Appointment A, Visit V
			    WHERE A.PersonId = ?
			    AND A.Status = 'D'
			    AND V.AppointmentId = A.Id
			    AND V.StartTime > ?
		    ";

            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.ExecuteScalar<int>(query, user.Id, DateTime.Today.StartOfWeek(DayOfWeek.Sunday));
            }
        }

        /// <summary>
        /// Counts the user's non-deleted 'D' appointments that came from a suggestion.
        /// </summary>
        public static Task<int> DoneSuggestionVisitsCount(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.Table<Appointment>()
                    .Where(item =>
                            item.PersonId == user.Id
                            && item.WasDeleted == false
                            && item.OriginSuggestionId != null
                            && item.Status == "D"
                        ).CountAsync();
            }
        }

        /// <summary>
        /// Counts the user's non-deleted 'D' appointments, whatever their origin.
        /// </summary>
        public static Task<int> DoneAppointmentsCount(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                return connection.Table<Appointment>()
                    .Where(item =>
                            item.PersonId == user.Id
                            && item.WasDeleted == false
                            && item.Status == "D"
                        ).CountAsync();
            }
        }

        /// <summary>
        /// Reads the summed difference from TotalVisitsDurationQuery as a tick count, so an empty
        /// result gives TimeSpan.Zero.
        /// </summary>
        public static async Task<TimeSpan> TotalVisitsDuration(User user)
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                var ticks = await connection.ExecuteScalar<long>(TotalVisitsDurationQuery, user.Id);
                return new TimeSpan(ticks);
            }
        }
    }
}
