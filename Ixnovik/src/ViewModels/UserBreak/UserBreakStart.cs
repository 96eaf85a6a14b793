/*
 * Lets the user pick a break length from Scheduling's durations, starting at the default. Save
 * stores a UserBreakInfo for the current user running from now for that length, then closes the
 * page.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Databases.Models;
using Xamarin.Forms;

namespace Ixnovik.ViewModels.UserBreak
{
    /// <summary>
    /// Starts a break of the chosen length from now.
    /// </summary>
    public class UserBreakStart : Base
    {
        private TimeSpan duration = Scheduling.GetDefaultDuration();

        public IEnumerable Durations => Scheduling.GetDurations();

        public TimeSpan Duration
        {
            get => duration;
            set { duration = value; OnPropertyChanged(nameof(Duration)); }
        }

        public ICommand Save { get; private set; }

        public UserBreakStart()
        {
            Save = new Command(async () => await DoSave());
        }

        private async Task DoSave()
        {
            // Read once so that start and end share one instant. For example, 10:00 with a
            // 15-minute duration ends at 10:15, in local time.
            var now = DateTime.Now;
            var breakInfo = new UserBreakInfo
            {
                StartTime = now,
                EndTime = now + Duration,
                User = AppConfig.User,
                GlobalUserId = AppConfig.GlobalUserId
            };
            await breakInfo.Save();
            await PopNavigation();
        }
    }
}
