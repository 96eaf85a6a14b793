/*
 * Backs the modal shown when a check-in has location problems for an appointment. The validator
 * lives on the bound appointment, and the location and distant-check-in flags read and write
 * straight through to it, so changes made here are seen on the appointment itself. The constructor
 * sets BindingAppointment first because every flag and the distance message depend on its
 * Validator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

using Ixnovik.Events;
using Ixnovik.Services;
using Ixnovik.Localization;
using Ixnovik.Helpers;

namespace Ixnovik.ViewModels
{
	public class CheckInInconsistenciesModal: Base
	{
		public ICommand OpenLocationSettings { get; private set; }
		public ICommand OpenAppSettings { get; private set; }
		public ICommand UpdateAddressCoordinates { get; private set; }
		public ICommand ConfirmDistantCheckIn { get; private set; }
		public ICommand Close { get; private set; }

		public IEnumerable Positions { get; private set; }

		public string InconsistenciesExplanation
		{
			get
			{
				return string.Format(AppResources.InconsistenciesExplanation, Environment.NewLine);
			}
		}

		public CheckInValidator Validator
		{
			get
			{
				return BindingAppointment.Validator;
			}
			set
			{
				BindingAppointment.Validator = value;
				OnPropertyChanged(nameof(Validator));
			}
		}

		public bool IsLocationDisabled
		{
			get
			{
				return Validator.IsLocationDisabled;
			}
			set
			{
				Validator.IsLocationDisabled = value;
				OnPropertyChanged(nameof(IsLocationDisabled));
			}
		}

		public bool IsLocationUnauthorized
		{
			get
			{
				return Validator.IsLocationUnauthorized;
			}
			set
			{
				Validator.IsLocationUnauthorized = value;
				OnPropertyChanged(nameof(IsLocationUnauthorized));
			}
		}

		public bool AllowDistantCheckIn
		{
			get
			{
				return Validator.AllowDistantCheckIn;
			}
			set
			{
				Validator.AllowDistantCheckIn = value;
				OnPropertyChanged(nameof(AllowDistantCheckIn));
			}
		}

		private Appointment bindingAppointment;
		private string distanceMessage;

		public Appointment BindingAppointment
		{
			get
			{
				return bindingAppointment;
			}
			set
			{
				bindingAppointment = value;
				OnPropertyChanged(nameof(BindingAppointment));
			}
		}

		public string DistanceMessage
		{
			get
			{
				return distanceMessage;
			}
			set
			{
				distanceMessage = value;
				OnPropertyChanged(nameof(DistanceMessage));
			}
		}
		
		public CheckInInconsistenciesModal(Appointment bindingAppointment)
		{
			BindingAppointment = bindingAppointment;

			OpenLocationSettings = new Command(DoOpenLocationSettings);
			OpenAppSettings = new Command(DoOpenAppSettings);
			ConfirmDistantCheckIn = new Command(DoConfirmDistantCheckIn);
			Close = new Command(DoClosePopup);

			UpdateDistanceMessage();
		}

		public async override System.Threading.Tasks.Task OnPageAppearing()
		{
			await base.OnPageAppearing();
		}

		void DoClosePopup()
		{
			ClosePopup();
		}

		async void DoConfirmDistantCheckIn()
		{
			// Nothing happens unless the validator permits a distant check-in.
			if (AllowDistantCheckIn)
			{
				// A latitude of exactly 0 is taken to mean no position was obtained, so the user
				// is warned and the check-in state stays unchanged.
				if (Validator.CurrentLocation.Latitude == 0)
				{
					await ShowAlert(AppResources.DialogTitleWarning, AppResources.CheckInNoLocation);
					return;
				}

				var response = await ShowAlert(AppResources.DialogTitleWarning, AppResources.CheckInDistantConfirmation, AppResources.Ok, AppResources.Cancel);

				if (!response)
				{
					return;
				}
				
				// After the user confirms, the flag is cleared and then the appointment's
				// CanCheckIn is copied from the validator, in that order.
				AllowDistantCheckIn = false;
				BindingAppointment.CanCheckIn = Validator.CanCheckIn;
			}
		}

		async void DoOpenAppSettings()
		{
			// Opens the app's settings only when location permission is missing; the
			// location-settings command below does the same only for a disabled location service.
			if (IsLocationUnauthorized)
			{
				DependencyService.Get<Helpers.ISystemTools>().OpenAppSettings();
			}
		}

		async void DoOpenLocationSettings()
		{
			if (IsLocationDisabled)
			{
				DependencyService.Get<Helpers.ISystemTools>().OpenLocationSettings();
			}
		}

		void UpdateDistanceMessage()
		{
			// A positive distance is shown through the localized distance format, so 250 fills it
			// as 250; zero or a negative value falls back to the no-location text.
			if (Validator.CheckInDistance > 0)
			{
				DistanceMessage = string.Format(AppResources.CheckInDistance, Validator.CheckInDistance);
			}
			else
			{
				DistanceMessage = AppResources.CheckInNoLocation;
			}
		}
	}
}
