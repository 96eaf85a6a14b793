/*
 * Macro for the create_appointment form. It reads name, person, company, address and contact from
 * the first five arguments, then takes the start from either one combined value or a separate date
 * and time.
 */
using System;

using CustomForms.Core.Extensions;

using Ixnovik.Databases;
using Ixnovik.Databases.Models;

namespace Ixnovik.Helpers.CustomFormMacros {
  public class CreateAppointment : AbstractCreateAppointment {
    public CreateAppointment(string appointmentName, int appointmentPersonId, int companyId, int addressId, int contactId) : base(appointmentName, appointmentPersonId, companyId, addressId, contactId) {
      this.CustomFormKey = "create_appointment";
      this.TriggerType = "on_complete";
      this.MaximumInputArguments = 7;
      this.MinimumInputArguments = 6;
    }

    public override void HandleFormData(object[] arguments) {
      this.AppointmentName = Convert.ToString(arguments[0]);
      this.AppointmentPersonId = Convert.ToInt32(arguments[1]);
      this.CompanyId = Convert.ToInt32(arguments[2]);
      this.AddressId = Convert.ToInt32(arguments[3]);
      this.ContactId = Convert.ToInt32(arguments[4]);
      
      // With seven arguments the date comes from the sixth and the hour and minute from the
      // seventh, with seconds set to zero. With six arguments the sixth is used whole.
      if (arguments.Length == this.MaximumInputArguments) {
        var startDate = Convert.ToDateTime(arguments[5]);
        var startTime = Convert.ToDateTime(arguments[6]);

        this.StartDateTime = new DateTime(startDate.Year, startDate.Month, startDate.Day, startTime.Hour, startTime.Minute, 0);

      } else {
        this.StartDateTime = Convert.ToDateTime(arguments[5]);
      }
    }
  }
}
