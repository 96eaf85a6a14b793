/*
 * Collects the report after a phone call, a rating and an optional note, then saves them and
 * returns to the root page. Loading runs from the constructor without being awaited and fills the
 * title with the appointment's company brand name once details arrive, unless a migration is
 * running, in which case it only warns and the title stays empty.
 */
using System;
using System.Windows.Input;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Ixnovik.Sync;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
	public class PhoneCallReport : Base
	{
		string noteText = string.Empty;
		string titleLabel = string.Empty;

		public ICommand SendReport { get; private set; }
		public string CallDurationInfo
		{
			get
			{
				// Minutes are truncated, so a call of 2 min 50 s shows 2.
				return string.Format(AppResources.PhoneCallEnded, (int)Item.Duration.TotalMinutes, Environment.NewLine, Environment.NewLine);
			}
		}

		public PhoneCall Item { get; private set; }
		public string NoteText
		{
			get
			{
				return noteText;
			}
			set
			{
				noteText = value;
				OnPropertyChanged(nameof(NoteText));
			}
		}
		public int Rating
		{
			get
			{
				return Item.Rating;
			}
			set
			{
				Item.Rating = value;
				OnPropertyChanged(nameof(Rating));
			}
		}
		public string TitleLabel
		{
			get
			{
				return titleLabel;
			}
			set
			{
				titleLabel = value;
				OnPropertyChanged(nameof(TitleLabel));
			}
		}
		
		public PhoneCallReport(PhoneCall phonecall)
		{
			Item = phonecall;

			SendReport = new Command(DoSendReport);

			LoadData();
		}
		
		async void DoSendReport()
		{
			await Item.Save(true, false);

			// A note is created only for non-empty text; it is attached to the appointment, and
			// the appointment is saved before the note.
			if (!string.IsNullOrEmpty(NoteText))
			{
				Note Note = new Note();
				Note.Value = NoteText;
				Note.AuthorId = AppConfig.User.Id;
				Note.CompanyId = Item.Appointment.Company.Id;
				Item.Appointment.Note = Note;

				await Item.Appointment.Save(true, false);
				await Note.Save(true, false);
			}

			PopToRoot();
			SegmentHelper.TrackEvent("Relatório de Telefonema Enviado");

			MqttSyncClient.Instance.PublishNow();
		}
		
		async void LoadData()
		{
			if (AppConfig.IsMigrating)
			{
				await ShowAlert(AppResources.DialogTitleWarning, AppResources.MigrationRunning);
				return;
			}

			await Item.Appointment.GetDetails();
			TitleLabel = Item.Appointment.Company.BrandName;
        }
    }
}
