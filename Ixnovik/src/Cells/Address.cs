/*
 * Edits one stored address through bindable properties that write straight through to the wrapped
 * record and raise change notifications. Country and State hold looked-up objects while the record
 * keeps only their codes, and setting Country clears State, so wherever both are set here Country
 * comes first. On construction the saved codes are resolved back into objects without being
 * awaited. The country picker page and device geolocation are the other ways to fill the fields:
 * geolocation asks for permission, finds placemarks, lets the user choose one when several have a
 * street, and copies its parts into the fields.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Abstractions;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Ixnovik.Pages;
using Ixnovik.Validations.Attributes;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ixnovik.Cells
{
    public class Address : Model<Databases.Models.Address>
    {
        Country country;
        State state;
        bool isCountrySelected;

        [Required("Name")]
        public String Name
        {
            get => Item.Name;
            set
            {
                Item.Name = value;
                OnPropertyChanged();
            }
        }

        [Required("StreetName")]
        public String StreetName
        {
            get => Item.StreetName;
            set
            {
                Item.StreetName = value;
                OnPropertyChanged();
            }
        }

        [Required("Number")]
        public String Number
        {
            get => Item.Number;
            set
            {
                Item.Number = value;
                OnPropertyChanged();
            }
        }

        public String Complement
        {
            get => Item.Complement;
            set
            {
                Item.Complement = value;
                OnPropertyChanged();
            }
        }

        public String ZipCode
        {
            get => Item.ZipCode;
            set
            {
                Item.ZipCode = value;
                OnPropertyChanged();
            }
        }

        [Required("City")]
        public String City
        {
            get => Item.City;
            set
            {
                Item.City = value;
                OnPropertyChanged();
            }
        }

        public String VatIdentification
        {
            get => Item.VatIdentification;
            set
            {
                Item.VatIdentification = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stores the object, writes its code (empty when null) to the record, then clears State,
        /// which also blanks the record's state code, so a state from another country never
        /// survives a country change.
        /// </summary>
        public Country Country
        {
            get => country;
            set
            {
                country = value;
                Item.Country = value?.Code ?? string.Empty;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasStates));
                State = null;
                IsCountrySelected = value != null;
            }
        }

        public State State
        {
            get => state;
            set
            {
                state = value;
                Item.State = value?.Code ?? string.Empty;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null Country makes the lifted comparison false, so no country means no states.
        /// </summary>
        public bool HasStates => Country?.States.Count > 0;

        /// <summary>
        /// Kept in step by the Country setter: true whenever a country is set.
        /// </summary>
        public bool IsCountrySelected
        {
            get => isCountrySelected;
            set
            {
                isCountrySelected = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowCountries { get; private set; }
        public ICommand GeolocateAddress { get; private set; }

        /// <summary>
        /// The loading call is async void, so the constructor returns before Country and State are
        /// resolved and they arrive later through change notifications.
        /// </summary>
        public Address(Databases.Models.Address address) : base(address)
        {
            ShowCountries = new Command(async () => await DoShowCountries());
            GeolocateAddress = new Command(DoGeolocateAddress);

            LoadAdditionalData();
        }

        private async void LoadAdditionalData()
        {
            // The saved state code is captured first because setting Country below clears State
            // and overwrites the record's state code with an empty string.
            var itemState = Item.State;
            // Looks the country up by the current culture's two-letter language code and the
            // stored country code; an unmatched code leaves Country null and the method stops.
            Country = await Country.GetCountry(CultureInfo.CurrentCulture.TwoLetterISOLanguageName, Item.Country);

            if (Country == null) return;

            // Picks the state whose code equals the saved one; none matching leaves State null and
            // the record's state code empty.
            State = Country.States.FirstOrDefault((item) => item.Code == itemState);
        }

        private async Task DoShowCountries()
        {
            // The list page receives OnCountrySelected as its callback, so the user's choice comes
            // back to this object.
            var page = new CountryList(OnCountrySelected);
            await NavigateTo(page);
        }

        private async Task OnCountrySelected(object sender, ItemSelectedArgs args)
        {
            // An item that is not a Country becomes null and clears the selection; either way the
            // page is then popped.
            var country = args.ItemSelected as Country;
            Country = country;
            await PopNavigation(true);
        }

        private async void DoGeolocateAddress()
        {
            // Without when-in-use location permission the user gets an explanation and nothing
            // else happens.
            var response = await PermissionHelper.RequestPermissionAsync(new Permissions.LocationWhenInUse());

            if (!response)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.DialogTitleWarning, AppResources.CheckInLocationPermissionExplanation, AppResources.Ok);
                return;
            }

            var popup = new GenericPopup(AppResources.ObtainingLocation);
            // Background taps cannot close the popup; the finally block removes it once the lookup
            // ends, whether it succeeded or failed.
            popup.CloseWhenBackgroundIsClicked = false;
            await ShowPopup(popup);

            try
            {
                // Waits at most ten seconds for a location fix.
                var request = new GeolocationRequest { Timeout = TimeSpan.FromSeconds(10) };
                var location = await Geolocation.GetLocationAsync(request);

                // The same popup is reused; only its message changes for the reverse-geocoding
                // step.
                popup.BindingContext.Message = AppResources.SearchingPlaces;
                var places = await Geocoding.GetPlacemarksAsync(location);
                // SelectPlaces is not awaited, so control returns here at its first await and the
                // popup is removed while any alert or action sheet it opened is still showing.
                SelectPlaces(places);
            }
            catch (Exception exc) when (exc is FeatureNotSupportedException || exc is FeatureNotEnabledException || exc is ArgumentNullException)
            {
                // Unsupported or disabled location features and null arguments are reported as
                // location not found; any other exception gets the general fetch-error message,
                // and both are tracked.
                await Application.Current.MainPage.DisplayAlert(AppResources.DialogTitleWarning, AppResources.LocationNotFound, AppResources.Ok);
                ExceptionTracker.Track(exc);
            }
            catch (Exception exc)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.DialogTitleWarning, AppResources.ErrorFetchingLocation, AppResources.Ok);
                ExceptionTracker.Track(exc);
            }
            finally
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }

        private async void SelectPlaces(System.Collections.Generic.IEnumerable<Placemark> places)
        {
            // Only placemarks with a street name count; the filter is lazy and is re-run by Count,
            // FirstOrDefault and the loop below.
            places = places.Where(p => !string.IsNullOrEmpty(p.Thoroughfare));

            var count = places.Count();

            if (count == 0)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.DialogTitleWarning, AppResources.StreetAddressNotFound, AppResources.Ok);
                return;
            }

            if (count == 1)
            {
                ParsePlacemark(places.FirstOrDefault());
                return;
            }

            // Both lists are filled in the same order, so a label's index in one is its
            // placemark's index in the other.
            var placemarks = new System.Collections.Generic.List<Placemark>();
            var formattedAddress = new System.Collections.Generic.List<string>();

            foreach (var p in places)
            {
                placemarks.Add(p);
                formattedAddress.Add($"{p.Thoroughfare}, {p.SubThoroughfare} - {p.SubAdminArea}");
            }

            var option = await Application.Current.MainPage.DisplayActionSheet(AppResources.Options, AppResources.Cancel, null, formattedAddress.ToArray());

            // Cancel or dismissal normally yields text that is not among the labels, so IndexOf
            // gives -1 and nothing changes. When two placemarks format to the same label, choosing
            // it fills from the first one.
            var selectedIndex = formattedAddress.IndexOf(option);

            if (selectedIndex < 0) return;

            var selectedPlacemark = placemarks[selectedIndex];
            ParsePlacemark(selectedPlacemark);
        }

        private async void ParsePlacemark(Placemark place)
        {
            // Missing street, number and postal code become empty strings rather than null.
            StreetName = place.Thoroughfare ?? string.Empty;
            Number = place.SubThoroughfare ?? string.Empty;
            ZipCode = place.PostalCode ?? string.Empty;
            // Country must be set before State because the Country setter clears State; the state
            // is matched against AdminArea by name or code and stays null when the country lookup
            // finds nothing.
            Country = await Country.GetCountry(CultureInfo.CurrentCulture.TwoLetterISOLanguageName, place.CountryCode);
            State = Country?.States.FirstOrDefault((s) => s.Name == place.AdminArea || s.Code == place.AdminArea);
            // City is assigned only after the country lookup returns, falling back from Locality
            // to SubAdminArea to an empty string.
            City = place.Locality ?? place.SubAdminArea ?? string.Empty;
        }
    }
}
