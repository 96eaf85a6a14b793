/*
 * Cell for a refused appointment form. The constructors only wrap the data. LoadData must be
 * awaited to load the form data and then its Appointment, after which SetInfo fills
 * AppointmentName and AppointmentDetails and notifies bindings.
 */
using System;
using System.Collections.Generic;
using Ixnovik.Databases.Models;
using Ixnovik.Databases;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Threading.Tasks;
using Xamarin.Forms;
using Ixnovik.Extensions;
using Ixnovik.Localization;

namespace Ixnovik.Cells
{
    public class Refused : Model<AppointmentFormData>
    {
        private string appointmentDetails;
        private string appointmentName;

        public string AppointmentDetails
        {
            get => appointmentDetails;
            set
            {
                appointmentDetails = value;
                OnPropertyChanged(nameof(AppointmentDetails));
            }
        }

        public string AppointmentName
        {
            get => appointmentName;
            set
            {
                appointmentName = value;
                OnPropertyChanged(nameof(AppointmentName));
            }
        }

        public string Reason
        {
            get => $"{AppResources.RefusalReason}: {Item.Reason}";
        }


        public Refused() : base(new Databases.Models.AppointmentFormData()) { }
        public Refused(AppointmentFormData appointmentFormData) :  base(appointmentFormData) { }

        /// <summary>
        /// Returns empty when the appointment has no Visit. A Visit without a StartTime yields
        /// DateTime.MinValue, which is formatted instead of giving an empty string. The format is
        /// day, abbreviated month and two-digit year, then 24-hour time, with month names following
        /// the current culture.
        /// </summary>
        private string getFormattedVisitTime()
        {
            DateTime? visitStart = null;
            if (Item.Appointment.Visit != null)
                visitStart = Item.Appointment.Visit.StartTime.GetValueOrDefault();

            if (visitStart.HasValue)
            {
                return $"{visitStart?.ToString("dd/MMM/yy")} {visitStart?.ToString("HH:mm")}";
            }

            return string.Empty;
        }

        public async Task LoadData()
        {
            await Item.GetDetails();
            await Item.Appointment.GetDetails();

            SetInfo();
        }

        private void SetInfo()
        {
            AppointmentName = Item.Appointment.Name;
            var company = Item.Appointment.Company?.BrandName;
            var date = getFormattedVisitTime();
            // A missing company interpolates as nothing, so with no company and no visit the text
            // is " - ".
            AppointmentDetails = $"{company} - {date}";
        }
    }
}
