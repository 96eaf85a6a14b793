/*
 * Shows one suggestion in a popup with its address pin, a time for the appointment and the custom
 * forms to choose from, and accepts or refuses it. The constructor starts loading details and the
 * map marker without waiting, and forms load each time the page appears. Accepting turns the
 * suggestion into an appointment today at the chosen time with the chosen form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Ixnovik.Databases.Models;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

using Localization = Ixnovik.Localization;

namespace Ixnovik.ViewModels
{
	public class Suggestion : BaseDetail<Databases.Models.Suggestion>
	{
		public ICommand Accept { get; private set; }
		public ICommand Refuse { get; private set; }

		private Position currentLocation;
		private List<CustomForm> forms;
		private CustomForm form = null;

		public Position CurrentLocation
		{
			get
			{
				return currentLocation;
			}
			set
			{
				currentLocation = value;
				OnPropertyChanged(nameof(CurrentLocation));
			}
		}
		public List<CustomForm> Forms
		{
			get
			{
				return forms;
			}
			private set
			{
				forms = value;
				OnPropertyChanged(nameof(Forms));
			}
		}
		public CustomForm Form
		{
			get
			{
				return form;
			}
			set
			{
				form = value;
				OnPropertyChanged(nameof(Form));
			}
		}
		public TimeSpan Time { get; set; }
		public ObservableCollection<Pin> Positions { get; private set; } = new ObservableCollection<Pin>();

		public Suggestion(Databases.Models.Suggestion suggestion) : base(suggestion)
		{
			Initialize();

			DateTime timeSetted = DateTime.Now;
			timeSetted = timeSetted.AddMinutes(60);
			// Defaults to one hour from now as a time of day; 14:20 gives 15:20, and 23:30 wraps
			// to 00:30.
			Time = timeSetted.TimeOfDay;
			Accept = new Command(DoAccept);
			Refuse = new Command(DoRefuse);
		}

		public async override Task OnPageAppearing()
		{
			await base.OnPageAppearing();

			LoadForms();
		}
		
		async void LoadForms()
		{
			Forms = (await CustomForm.GetAll()).Cast<CustomForm>().ToList();

			// A single form is selected for the user; with several, one must be picked.
			if (Forms.Count() == 1)
            {
				Form = Forms.FirstOrDefault();
			}
		}

		async void Initialize()
		{
			await Item.GetDetails();

			LoadAddressMarker();
		}
		 
		async void DoAccept()
		{
			// Forms are still loading; nothing can be accepted yet.
			if (Forms == null)
			{
				return;
			}

			// With forms available a choice is required; with none, acceptance goes ahead with a
			// null form.
			if (Forms.Count() > 0 && Form == null)
			{
				ShowAlert(Localization.AppResources.Alert, Localization.AppResources.SelectForm);
				return;
			}

			// Only the time of day is chosen, so the date is today's.
			DateTime appointmentTime = DateTime.Now.Date + Time;
			await Item.Accept(string.Format(Ixnovik.Localization.AppResources.SuggestionName, Item.Company.BrandName), appointmentTime, Form);
			ClosePopup();
		}

		async void DoRefuse()
		{
			await Item.Refuse();
			ClosePopup();
		}

		async void LoadAddressMarker()
		{
			if (Item.Address == null)
			{
				return;
			}

			var address = Item.Address;
			var location = address.MainLocation;

			if (location == null)
			{
				return;
			}

			// A missing latitude or longitude falls back to 0 in the pin.
			Pin marker = new Pin()
			{
				Label = address.Name,
				Position = new Xamarin.Forms.Maps.Position(location.Latitude ?? 0, location.Longitude ?? 0)
			};

			Positions.Add(marker);
			CurrentLocation = marker.Position;
		}
	}
}
