/*
 * Stores one calendar slot of an appointment together with the scheduling user and lateness
 * fields, is stamped with SchedulingTime when constructed, and maps its Beginning–End span onto a
 * fixed list of durations.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class Scheduling : AccountRelatedModel
    {
        protected override string RemoteAppName => "calendr";
        [Indexed]
        public DateTime Beginning { get; set; }
        public DateTime End { get; set; }
        [Indexed]
        public bool Late { get; set; }
        [JsonProperty("appointment")]
        public int? GlobalAppointmentId { get; set; }
        [ForeignKey(typeof(Appointment))]
        public int? AppointmentId { get; set; }
        [ManyToOne("AppointmentId")]
        [JsonIgnore]
        public Appointment Appointment { get; set; }

        [JsonProperty("scheduler")]
        public int? GlobalSchedulerId { get; set; }
        [ForeignKey(typeof(User))]
        public int? SchedulerId { get; set; }
        [ManyToOne("SchedulerId")]
        [JsonIgnore]
        public User Scheduler { get; set; }

        /// <summary>
        /// Set to the construction time; Beginning and End hold the scheduled slot itself.
        /// </summary>
        public DateTime? SchedulingTime { get; set; }
        public DateTime? LatenessTimestamp { get; set; }
        public Scheduling()
        {
            SchedulingTime = DateTime.Now;
        }

        public static readonly TimeSpan BEGINNING_OFFSET = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Returns the first entry of GetDurations that reaches End from Beginning, so the list
        /// must stay in ascending order. Example: 9:00 to 9:40 skips 15 and 30 minutes and returns
        /// 45. If either bound is unset or the span is longer than 8 hours, the 60-minute default
        /// is returned.
        /// </summary>
        public TimeSpan Duration()
        {
            if (Beginning != default(DateTime) && End != default(DateTime))
            {
                foreach (var duration in GetDurations())
                {
                    if (Beginning.Add(duration) >= End)
                    {
                        return duration;
                    }
                }
            }
            return GetDefaultDuration();
        }

        public static List<TimeSpan> GetDurations()
        {
            return new List<TimeSpan>() {
                TimeSpan.FromMinutes(15),
                TimeSpan.FromMinutes(30),
                TimeSpan.FromMinutes(45),
                TimeSpan.FromHours(1), 
                TimeSpan.FromMinutes(75), 
                TimeSpan.FromMinutes(90), 
                TimeSpan.FromMinutes(105), 
                TimeSpan.FromHours(2), 
                TimeSpan.FromHours(3), 
                TimeSpan.FromHours(4), 
                TimeSpan.FromHours(8), 
            };
        }
        /// <summary>
        /// The same 60 minutes as the TimeSpan.FromHours(1) entry, and the span Suggestion.Accept
        /// gives new schedulings.
        /// </summary>
        public static TimeSpan GetDefaultDuration()
        {
            return TimeSpan.FromMinutes(60);
        }
    }
}
