/*
 * Account-wide settings and flags, with the remote app name fixed to "common". `Settings` holds
 * raw JSON that `GetAppointmentType` reads one path from. `IsWorkingDay` first checks for a
 * holiday, then a working-day entry, then that entry's hours.
 */
using SQLite;
using System;
using Newtonsoft.Json;
using Ixnovik.Serializers.Converters;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Databases.Models
{
    public class Account : DjangoBaseModel
    {
        protected override string RemoteAppName => "common";

        [MaxLength(64)]
        public string TimezoneName { get; set; }

        public string AccountName { get; set; }

        [JsonConverter(typeof(TimeSpanConverter))]
        public long SuggestionGenerationTime { get; set; }

        public bool AllowProposalsCreation { get; set; }

        public bool RequirePin { get; set; }

        public bool CompanyPermissionEnabled { get; set; }

        public bool EstimateDistance { get; set; }

        public bool BlockAppOutsideWorkingHours { get; set; }

        public bool BlockChecksOutsideWorkingHours { get; set; }

        public bool AchievementsEnabled { get; set; }

        public bool AutomaticCheckout { get; set; }

        public bool RequireAppUpdated { get; set; }

        private string settings;

        [JsonConverter(typeof(JsonValueConverter), "WriteDefaultObject")]
        public string Settings
        {
            get { return settings; }
            set
            {
                settings = value;
            }
        }

        /// <summary>
        /// Gets the Appointment Type defined for a Custom Form by it's name, from the <see cref="Settings"/> property
        /// </summary>
        /// <param name="customFormName">Name of the custom form</param>
        /// <returns></returns>
        public string GetAppointmentType(string customFormName)
        {
            try
            {
                // For Settings {"custom_forms":{"appointment_type_map":{"Visit":"A"}}} and name
                // "Visit" this returns "A"; a missing key makes an indexer return null and the
                // next access throws, which lands in the catch.
                return (string)JObject.Parse(Settings)["custom_forms"]["appointment_type_map"][customFormName].Value<string>();
            }
            catch (Exception ex)
            {
                // Any failure, including null or malformed `Settings`, is reported to App Center
                // as a non-fatal error, and callers get an empty string instead of an exception.
                Crashes.TrackError(
                    new Exception($"Warning: the custom form {customFormName} has no AppointmentType associated to it."));
                return string.Empty;
            }
        }

        /// <summary>
        /// Determines whether the provided time is inside current account's working hours
        /// </summary>
        /// <param name="timestamp">Time to check</param>
        /// <returns></returns>
        public async Task<bool> IsWorkingDay(DateTime timestamp)
        {
            // A holiday on the date returns false before working hours are consulted, even when
            // the time falls inside them.
            var holidayForToday = await AccountHoliday.GetHoliday(timestamp);
            if (holidayForToday != null)
            {
                return false;
            }

            AccountWorkingDay workingDay = await AccountWorkingDay.GetForDay(timestamp);
            // A date with no working-day entry counts as non-working.
            if (workingDay == null)
            {
                return false;
            }
            else
            {
                // With a working-day entry present, the time of day decides the result.
                return workingDay.IsInWorkingHour(timestamp);
            }
        }
    }

}
