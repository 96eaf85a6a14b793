/*
 * Runs the app's side menu: it builds a header group and a main group of menu items, swaps the
 * flyout's detail page when an item is chosen, and refreshes counters on three items whenever
 * OnMasterPresented runs. Those three items are kept in properties so the counts land on the same
 * objects shown in the menu. When the page appears, the signed-in user and account are attached to
 * the Sentry scope, and the support item opens Intercom with an HMAC-signed user id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CustomForms.XamarinForms;
using Ixnovik.Collections;
using Ixnovik.Constants;
using Ixnovik.Databases.Models;
using Ixnovik.Menu;
using Intercom.Forms;
using Microsoft.AppCenter.Crashes;
using Sentry;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Ixnovik.ViewModels
{
	public class Home : Base
    {
		AppointmentsItem AppointmentsItem { get; set; }
		RefusedItem RefusedItem { get; set; }
		SuggestionsItem SuggestionsItem { get; set; }

		public IEnumerable MenuItems { get; set; }
        /// <summary>
        /// Read from the application on each access, so it follows whatever main page is current.
        /// </summary>
        public FlyoutPage MasterPage
		{
			get
			{
				return Application.Current.MainPage as FlyoutPage;
			}
		}
        public ICommand ItemSelected { get; private set; }

        public Home()
		{
			AppointmentsItem = new AppointmentsItem();
			RefusedItem = new RefusedItem();
			SuggestionsItem = new SuggestionsItem();

			SetupMenu();

			ItemSelected = new Command<Item>(OnItemSelected);
		}

		public async override Task OnPageAppearing()
        {
            await base.OnPageAppearing();

			await SetupSentry();
        }

		async void OnItemSelected(Item item)
        {
            NavigationPage nav = new NavigationPage
            {
                BarBackgroundColor = Constants.Colors.IxnovikColor,
                BarTextColor = Color.White
            };

			// Id 0 uses a navigation page made by CustomForm.Create, so the bar colours are
			// applied again; ids 10, 2, 1, 4, 5 and 8 push their page onto the plain one built
			// above.
			if (item.Id == 0)
			{
				nav = global::CustomForms.XamarinForms.CustomForm.Create();
                nav.BarBackgroundColor = Constants.Colors.IxnovikColor;
                nav.BarTextColor = Color.White;

                await nav.PushAsync(new Pages.Appointments());
			}
            else if(item.Id == 10)
            {
                await nav.PushAsync(new Pages.Refused());
            }
			else if (item.Id == 2)
			{
				await nav.PushAsync(new Pages.Feed());
			}
			else if (item.Id == 1)
			{
				await nav.PushAsync(new Pages.Suggestions());
			}
			else if (item.Id == 4)
			{
				await nav.PushAsync(new Pages.Map());
			}
			else if (item.Id == 5)
			{
				await nav.PushAsync(new Pages.Settings());
			}
			else if (item.Id == 8)
			{
				await nav.PushAsync(new Pages.SyncQueue());
			}
			else if (item.Id == 9)
			{
				// Intercom is shown over the current screen, so the detail page is left unchanged.
				ShowIntercom();
				return;
			}
			else
			{
                // Any other id changes nothing.
                return;
			}

			// Only a pushed page reaches here: the new stack replaces the detail and the menu
			// closes.
			nav.Title = item.Title;
			MasterPage.Detail = nav;
			MasterPage.IsPresented = false;
		}

		async void SetupMenu()
		{
			var headerGroup = new ListItemGroup
			{
				new HeaderItem()
			};

			headerGroup.ShowSeparator = false;

			var mainGroup = new ListItemGroup
			{
				AppointmentsItem,
                RefusedItem,
				SuggestionsItem,
				new ActivitiesItem(),
				new MapItem(),
				new SettingsItem(),
				new SyncItem(),
				new SupportItem()
			};

			MenuItems = new GroupedList { headerGroup, mainGroup };
			OnPropertyChanged(nameof(MenuItems));
		}

		public async Task OnMasterPresented()
		{
			// refresh de numbers on menu
			IEnumerable appointments = await Databases.Models.Appointment.Pending();
			var appointmentsCount = appointments.Cast<Databases.Models.Appointment>().ToList().Count();

			var refused = await AppointmentFormData.GetRefused();

			var suggestions = await Databases.Models.Suggestion.Acceptables();
			var suggestionsCount = suggestions.Cast<Databases.Models.Suggestion>().ToList().Count();

			// Counts are assigned after all three queries finish, so the menu updates them
			// together.
			AppointmentsItem.Count = appointmentsCount;
            RefusedItem.Count = refused.Count;
			SuggestionsItem.Count = suggestionsCount;
		}

        private async Task SetupSentry()
        {
            var user = AppConfig.User;
            var account = await AppConfig.GetCurrentAccount();

            // For example, user 7 in account "North" with id 3 gives "UserID: 7 - Account North
            // (ID: 3)".
            string id =
                "UserID: " + user.GlobalId
                + " - Account " + account.AccountName
                + " (ID: " + account.GlobalId + ")";

            String username = user.FullName + " (ID: " + user.GlobalId + ")";
            String email = user.Email;

            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser
                {
                    Id = id,
                    Username = username,
                    Email = email
                };
            });
        }

        void ShowIntercom()
        {
            var user = AppConfig.User;
            string secretKey = Device.RuntimePlatform == Device.Android
                    ? "YOUR_ANDROID_INTERCOM_SECRET" : "YOUR_IOS_INTERCOM_SECRET";

            var intercomUserId = GetIntercomUserId(user);
            // The user hash is set before the same user id is registered, and the messenger opens
            // after both.
            string hmacToken = Helpers.HmacDigest.CreateToken(intercomUserId, secretKey);

            CrossIntercomService.Current.SetUserHash(hmacToken);
            CrossIntercomService.Current.RegisterUserWithUserId(intercomUserId);
            CrossIntercomService.Current.PresentMessenger();

            MasterPage.IsPresented = false;
        }

        /// <summary>
        /// Generates the userId used in Intercom.
        /// </summary>
        /// <returns>The pattern of information used in Intercom.</returns>
        /// <param name="user">User.</param>
        string GetIntercomUserId(User user)
        {
            var appEnvironment = "FL-SALES-PROD";

            // A user GlobalId of 42 yields "FL-SALES-PROD:42".
            return $"{appEnvironment}:{user.GlobalId}";
        }
	}
}
