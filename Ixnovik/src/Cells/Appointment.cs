/*
 * Presents one stored appointment for a list: it exposes name, company, status and a time-range
 * label computed from the record, plus background and text colours loaded asynchronously. Only the
 * constructor that takes a record starts that loading, and it is skipped with an alert while a
 * migration is running.
 */
using System;
using Ixnovik.Databases.Models;
using Ixnovik.Extensions;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Xamarin.Forms;

namespace Ixnovik.Cells
{
    public class Appointment : Model<Databases.Models.Appointment>
    {
        Color color;
        Color textColor;

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                OnPropertyChanged();
            }
        }

        public Color TextColor
        {
            get => textColor;
            set
            {
                textColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter writes to the record without raising change notifications, so bound values
        /// such as FormattedScheduling and StatusIcon are not refreshed by it.
        /// </summary>
        public string Status
        {
            get => Item.Status;
            set
            {
                Item.Status = value;
            }
        }

        public String Name => Item.Name;
        public String CompanyName => Item.Company?.BrandName;
        public DateTime? SchedulingStart => Item.Visit?.SchedulingStart;
        public String FormattedScheduling
        {
            get
            {
                // Status D shows the sync-pending text instead of a time range.
                if (Item.Status == "D")
                {
                    return AppResources.SyncPending;
                }

                DateTime? time = null;
                var scheduling = Item.BeginningScheduling;

                if (scheduling == null) return String.Empty;

                // Statuses T and C take the start from the scheduling record, others from the
                // visit's start time; both end at the scheduling end. A beginning of 09:00 and end
                // of 10:30 under status T give 09:00 - 10:30; no visit under another status leaves
                // the label empty.
                if (Item.Status == "T" || Item.Status == "C")
                {
                    time = Item.BeginningScheduling.Beginning;
                }
                else if (Item.Visit != null)
                {
                    time = Item.Visit.StartTime;
                }

                if (time != null)
                {
                    return $"{time?.ToString("HH:mm")} - {scheduling.End.ToString("HH:mm")}";
                }

                return String.Empty;
            }
        }
        public String StatusIcon
        {
            get
            {
                // Status D selects one glyph; every other status selects the other.
                if (Item.Status == "D")
                {
                    return "\uF06A";
                }
                else
                {
                    return "\uF124";
                }
            }
        }

        public Appointment() : base(new Databases.Models.Appointment())
        {
        }

        public Appointment(Databases.Models.Appointment appointment) : base(appointment)
        {
            LoadData();
        }

        /// <summary>
        /// Async void and not awaited by the constructor: Color and TextColor keep their defaults
        /// until the details, then the colour, then the text colour have loaded in turn.
        /// </summary>
        private async void LoadData()
        {
            if (AppConfig.IsMigrating)
            {
                Alert.ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
                return;
            }

            await Item.GetDetails();
            Color = await Item.GetColor();
            TextColor = await Item.GetTextColor();
        }
    }
}
