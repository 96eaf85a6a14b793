/*
 * Creates an appointment with a one-hour scheduling and a visit from the arguments of a custom
 * form macro. Handle checks the argument count, then lets the virtual HandleFormData copy the
 * arguments into the properties. It builds the three objects in order, because each one needs the
 * one before, and then saves them. Subclasses set the argument limits and the form key in their
 * constructors, and they can override CreateVisit to add to the visit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CustomForms.Core.Extensions;

using Ixnovik.Databases;
using Ixnovik.Databases.Models;

namespace Ixnovik.Helpers.CustomFormMacros {
  public class AbstractCreateAppointment : IMacroCallHandler {
    public int AddressId { get; set; }
    public string AppointmentName { get; set; }
    public int AppointmentPersonId { get; set; }
    public IDictionary<string, string> Arguments { get; set; }
    public int CompanyId { get; set; }
    public int ContactId { get; set; }
    public string CustomFormKey { get; set; }
    public int MaximumInputArguments { get; set; }
    public int MinimumInputArguments { get; set; }
    public DateTime StartDateTime { get; set; }
    public string TriggerType { get; set; }

    /// <summary>
    /// The constructor fills only Arguments; the properties that Handle reads are set by
    /// HandleFormData.
    /// </summary>
    public AbstractCreateAppointment(string appointmentName, int appointmentPersonId, int companyId, int addressId, int contactId) {
      this.Arguments = GetArgumentsDict(appointmentName, appointmentPersonId, companyId, addressId, contactId);
    }

    IDictionary<string, string> GetArgumentsDict(string appointmentName, int appointmentPersonId, int companyId, int addressId, int contactId) {
      return new Dictionary<string, string>() {
        {"AppointmentName",       appointmentName},
        {"AppointmentPersonId",   appointmentPersonId.ToString()},
        {"CompanyId",             companyId.ToString()},
        {"AddressId",             addressId.ToString()},
        {"ContactId",             contactId.ToString()}
          };
    }
    public async Task Handle(object[] arguments) {
      // Limits are inclusive; with a minimum of 6 and a maximum of 7, both 6 and 7 arguments pass,
      // and 5 or 8 throw before anything is built.
      if (arguments.Length < this.MinimumInputArguments || arguments.Length > this.MaximumInputArguments) {
        throw new InvalidOperationException(string.Format("Between {0} and {1} arguments expected", this.MinimumInputArguments, this.MaximumInputArguments));
      }

      var account = AppConfig.CurrentAccount;

      this.HandleFormData(arguments);

      // A UTC start is turned into local time before the scheduling and the visit copy it, so all
      // three objects share one local start.
      if (this.StartDateTime.Kind == DateTimeKind.Utc) {
        this.StartDateTime = this.StartDateTime.ToLocalTime();
      }

      var newAppointment = await this.CreateAppointment(account);
      var newScheduling = this.CreateScheduling(account, newAppointment);
      var newVisit = await this.CreateVisit(account, newAppointment, newScheduling);

      // The objects are saved appointment, then scheduling, then visit. The scheduling and the
      // visit both reference the appointment, and nothing is saved if building any object throws.
      await newAppointment.Save(true, false);
      await newScheduling.Save(true, false);
      await newVisit.Save(true, false);
    }

    /// <summary>
    /// The base version does nothing, so without an override the properties keep their default
    /// values.
    /// </summary>
    public virtual void HandleFormData(object[] arguments) {
    }

    async Task<Appointment> CreateAppointment(Account account) {
      var result = new Appointment {
        Account = account,
        Person = await Db.Get<User>(this.AppointmentPersonId),
        Name = this.AppointmentName,
        Status = "T",
        Company = await Db.Get<Company>(this.CompanyId),
        Contact = this.ContactId > 0 ? await Db.Get<Contact>(this.ContactId) : null,
        CreatedBy = AppConfig.User
      };
      return result;
    }
    Scheduling CreateScheduling(Account account, Appointment appointment) {
      var result = new Scheduling() {
        Account = account,
        Appointment = appointment,
        Beginning = this.StartDateTime,
      };
      // Every scheduling lasts exactly one hour; a start of 14:00 ends at 15:00.
      result.End = result.Beginning + TimeSpan.FromHours(1);

      result.Scheduler = AppConfig.User;

      return result;
    }
    public virtual async Task<Visit> CreateVisit(Account account, Appointment appointment, Scheduling scheduling) {
      var result = new Visit {
        Account = account,
        Appointment = appointment,
        Address = this.AddressId > 0 ? await Db.Get<Address>(this.AddressId) : null,
        SchedulingStart = scheduling.Beginning,
        SchedulingEnd = scheduling.End,
      };
      return result;
    }
  }
}
