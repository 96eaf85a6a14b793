/*
 * Macro for the create_customform_appointment form. It reads the same values as the plain
 * appointment macro and adds a custom form name as its last argument, which is attached to the
 * created visit.
 */
using System;
using System.Threading.Tasks;

using CustomForms.Core.Extensions;

using Ixnovik.Databases;
using Ixnovik.Databases.Models;

namespace Ixnovik.Helpers.CustomFormMacros {
  public class CreateCustomFormAppointment : AbstractCreateAppointment {
    public string VisitCustomFormName { get; set; }

    public CreateCustomFormAppointment(string appointmentName, int appointmentPersonId, int companyId, int addressId, int contactId) : base(appointmentName, appointmentPersonId, companyId, addressId, contactId) {
      this.CustomFormKey = "create_customform_appointment";
      this.TriggerType = "on_complete";
      this.MaximumInputArguments = 8;
      this.MinimumInputArguments = 7;
    }

    public override void HandleFormData(object[] arguments) {
      this.AppointmentName = Convert.ToString(arguments[0]);
      this.AppointmentPersonId = Convert.ToInt32(arguments[1]);
      this.CompanyId = Convert.ToInt32(arguments[2]);
      this.AddressId = Convert.ToInt32(arguments[3]);
      this.ContactId = Convert.ToInt32(arguments[4]);

      // With eight arguments the start is split into a date and a time as in the plain macro. With
      // seven the sixth argument is the whole start.
      if (arguments.Length == this.MaximumInputArguments) {
        var startDate = Convert.ToDateTime(arguments[5]);
        var startTime = Convert.ToDateTime(arguments[6]);

        this.StartDateTime = new DateTime(startDate.Year, startDate.Month, startDate.Day, startTime.Hour, startTime.Minute, 0);

      }
      else {
        this.StartDateTime = Convert.ToDateTime(arguments[5]);
      }

      // The form name is always the last argument: index 7 of eight, or index 6 of seven.
      this.VisitCustomFormName = Convert.ToString(arguments[arguments.Length - 1]);
    }

    public override async Task<Visit> CreateVisit(Account account, Appointment appointment, Scheduling scheduling) {
      var result = await base.CreateVisit(account, appointment, scheduling);
      // The visit built by the base class gets the form looked up by that name before Handle saves
      // it.
      result.Form = await Databases.Models.CustomForm.GetFormByName(this.VisitCustomFormName);
      return result;
    }
  }
}
