/*
 * Records a phone call linked one-to-one to an appointment, with an optional address, and syncs it
 * with the "calendr" app. Both counts join Appointment and match the user's id against
 * Appointment.PersonId, skipping deleted calls and deleted appointments.
 */
using System;
using SQLiteNetExtensions.Attributes;
using System.Threading.Tasks;
using SQLite;
using Newtonsoft.Json;

namespace Ixnovik.Databases.Models
{
	public class PhoneCall : AccountRelatedModel
	{
		protected override string RemoteAppName => "calendr";

		[JsonProperty("appointment")]
		public int? GlobalAppointmentId {
			get;
			set;
		}

		[ForeignKey(typeof(Appointment))]
		public int? AppointmentId {
			get;
			set;
		}

		[OneToOne(nameof(AppointmentId))]
		[JsonIgnore]
		public Appointment Appointment { get; set; }

		[JsonProperty("address")]
		public int? GlobalAddressId {
			get;
			set;
		}

		[ForeignKey(typeof(Address))]
		public int? AddressId {
			get;
			set;
		}

		[ManyToOne(nameof(AddressId))]
		[JsonIgnore]
		public Address Address { get; set; }

		[SQLite.Indexed]
		public DateTime? StartTime {
			get;
			set;
		}

		[SQLite.Indexed]
		public DateTime? EndTime {
			get;
			set;
		}

		public int Rating {
			get;
			set;
		}

		[JsonIgnore]
		public TimeSpan Duration {
			// A null time counts as DateTime.MinValue. Two null times give zero, and a start with
			// no end gives a large negative span.
			get { return EndTime.GetValueOrDefault() - StartTime.GetValueOrDefault(); }
		}

		/// <summary>
		/// Counts only calls whose start and end times are both still null.
		/// </summary>
		public static Task<int> CountByUser(User user)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				return conn.ExecuteScalar<int>(@"
					SELECT COUNT(p.Id)
					FROM PhoneCall p, Appointment a
					WHERE a.WasDeleted = 0
					AND p.WasDeleted = 0
					AND p.AppointmentId = a.Id
					AND a.PersonId = ?
					AND p.StartTime is null
					and p.EndTime is null
					", user.Id
				);
			}
		}

		/// <summary>
		/// Uses strict bounds on both ends. When day is midnight, a call starting exactly at
		/// midnight is left out. A day of 15:00 makes the window run from 15:00 to 15:00 the next
		/// day.
		/// </summary>
		public static Task<int> CountByUserInDay(User user, DateTime day)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				return conn.ExecuteScalar<int>(@"
					SELECT COUNT(p.Id)
					FROM PhoneCall p, Appointment a
					WHERE a.WasDeleted = 0
					AND p.WasDeleted = 0
					AND p.AppointmentId = a.Id
					AND a.PersonId = ?
					AND p.StartTime > ?
					and p.StartTime < ?
					", user.Id, day, day + TimeSpan.FromDays(1)
				);
			}
		}
	}
}
