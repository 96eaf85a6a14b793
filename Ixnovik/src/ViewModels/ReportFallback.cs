/*
 * Lets the user end an appointment's visit and send its report with a rating, a note and a
 * visit-duration message. The constructor gives the appointment a fresh note linked to it,
 * replacing any earlier note object, and sets the in-progress flag from status "P" before building
 * the duration text, which reads that flag. Ending and sending both publish pending sync data and
 * stop visit location tracking.
 */
using System;
using System.Windows.Input;

using Ixnovik.Databases.Models;
using Ixnovik.Localization;

using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
	public class ReportFallback : Base
	{
		public bool isAppointmentInProgress;
		public string visitDurationInfo;

		public ICommand EndAppointment { get; private set; }
		public bool IsAppointmentInProgress
		{
			get
			{
				return isAppointmentInProgress;
			}
			set
			{
				isAppointmentInProgress = value;
				OnPropertyChanged(nameof(IsAppointmentInProgress));
			}
		}

		public Databases.Models.Appointment Item { get; private set; }

		public string Name
		{
			get
			{
				return Item.Name;
			}
		}
		public string Note
		{
			get
			{
				return Item.Note.Value;
			}
			set
			{
				Item.Note.Value = value;
				OnPropertyChanged(nameof(Note));
			}
		}
		public int Rating
		{
			get
			{
				return Item.Visit.Rating;
			}
			set
			{
				Item.Visit.Rating = value;
				OnPropertyChanged(nameof(Rating));
			}
		}
		public ICommand SendReport { get; private set; }
		public string VisitDurationInfo
		{
			get
			{
				return visitDurationInfo;
			}
			set
			{
				visitDurationInfo = value;
				OnPropertyChanged(nameof(VisitDurationInfo));
			}
		}
		
		public ReportFallback(Databases.Models.Appointment appointment)
		{
			Item = appointment;
			Item.Note = new Databases.Models.Note {Appointment = Item, AppointmentId = Item.Id};
			EndAppointment = new Command(DoEndAppointment);
			IsAppointmentInProgress = Item.Status == "P";
			SendReport = new Command(DoSendReport);
			VisitDurationInfo = GetElapsedTimeMessage();
		}

		async void DoEndAppointment()
		{
			await Item.End();

			// Clearing the flag first makes the message switch from elapsed-so-far to start-to-end
			// time.
			IsAppointmentInProgress = false;
			VisitDurationInfo = GetElapsedTimeMessage();
			Helpers.SegmentHelper.TrackEvent("Compromisso Encerrado");

			Sync.MqttSyncClient.Instance.PublishNow();
			Services.Visit.EndLocation(Item.Visit);
		}

		async void DoSendReport()
		{
			await Item.Finish();
			// The rating is given after the meeting ended, whose save has already stored the visit.
			await Item.Visit.Save(true, false);

			// Empty notes are not saved; a non-empty one gets the user as author, the
			// appointment's company and, if present, its opportunity.
			if (!string.IsNullOrEmpty(Item.Note.Value))
			{
				Item.Note.Author = AppConfig.User;
				Item.Note.AuthorId = AppConfig.User.Id;
				Item.Note.Company = Item.Company;
				Item.Note.CompanyId = Item.Company.Id;

				if (Item.Opportunity != null)
				{
					Item.Note.Opportunity = Item.Opportunity;
					Item.Note.OpportunityId = Item.Opportunity.Id;
				}

				await Item.Note.Save(true, false);
			}

			PopToRoot();
			Helpers.SegmentHelper.TrackEvent("Relatório Enviado");

			Sync.MqttSyncClient.Instance.PublishNow();
			Services.Visit.EndLocation(Item.Visit);
		}
		
		string GetElapsedTimeMessage()
		{
			// A missing start time becomes MinValue and is replaced by now minus FIX_DURATION, so
			// the shown length falls back to that fixed value.
			DateTime startTime = Item.Visit.StartTime.GetValueOrDefault();
			if (startTime == DateTime.MinValue)
			{
				startTime = DateTime.Now - Databases.Models.Appointment.FIX_DURATION;
			}
			TimeSpan elapsedTime = TimeSpan.Zero;

			if (IsAppointmentInProgress)
			{
				elapsedTime = FixElapsedTime(DateTime.Now - startTime);
				return string.Format(AppResources.VisitInProgress, (int)elapsedTime.TotalMinutes, Environment.NewLine);
			}

			// A missing end time becomes MinValue, so the difference is negative and clamps to 0
			// minutes; start 10:00 and end 10:45 give 45.
			var endTime = Item.Visit.EndTime.GetValueOrDefault();
			elapsedTime = FixElapsedTime(endTime - startTime);
			return string.Format(AppResources.VisitEnded, (int)elapsedTime.TotalMinutes, Environment.NewLine);
		}

		TimeSpan FixElapsedTime(TimeSpan elapsedTime)
		{
			// Lengths above MAX_DURATION are replaced by FIX_DURATION rather than capped at the
			// maximum, and negative lengths become zero.
			if (elapsedTime > Databases.Models.Appointment.MAX_DURATION)
			{
				return Databases.Models.Appointment.FIX_DURATION;
			}
			if (elapsedTime < TimeSpan.Zero)
			{
				return TimeSpan.Zero;
			}

			return elapsedTime;
		}
	}
}
