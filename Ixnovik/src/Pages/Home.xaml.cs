/*
 * The flyout root page. Its view model is told each time the page appears and each time the menu
 * opens.
 */
using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class Home : FlyoutPage
    {
        public new ViewModels.Home BindingContext
        {
            get => base.BindingContext as ViewModels.Home;
            set => base.BindingContext = value;
        }

        public Home()
        {
            InitializeComponent();
            BindingContext = new ViewModels.Home();
            // The menu counters are read again each time the menu opens.
            IsPresentedChanged += async (sender, args) =>
            {
                // IsPresentedChanged also fires when the menu closes. The check makes only an
                // opening reload the menu.
                if (IsPresented)
                    await BindingContext.OnMasterPresented();
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first one.
            BindingContext.OnPageAppearing();
        }
    }
}
