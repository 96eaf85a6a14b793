/*
 * Groups list items under an optional date, exposing its two-digit day, short weekday name and a
 * color comparing it with today; both strings are null without a date.
 */
using System.Windows.Input;
using System.Collections.Generic;
using System;
using Ixnovik.Constants;
using Xamarin.Forms;

namespace Ixnovik.Collections
{
    public class AppointmentItemGroup : ListItemGroup
    {
        public DateTime? Date { get; private set; }
        public string Day { get; private set; }
        public string DayOfWeek { get; private set; }

        public Color Color
        {
            get
            {
                var now = DateTime.Now;
                // Only the date parts are compared, so any time of day counts as the same day; a
                // null Date becomes DateTime.MinValue and so yields AppointmentLate.
                int comparison = DateTime.Compare(Date.GetValueOrDefault().Date, now.Date);

                if (comparison < 0) return Colors.AppointmentLate;

                if (comparison == 0) return Colors.AppointmentInTime;

                return Colors.AppointmenFuture;
            }
        }

        public ICommand ItemSelected { get; set; } = default!;

        public AppointmentItemGroup(DateTime? date, IEnumerable<object> items) : base(items)
        {
            Date = date;
            Day = date.HasValue ? date.Value.ToString("dd") : null;
            DayOfWeek = date.HasValue ? date.Value.ToString("ddd") : null;
        }
    }
}
