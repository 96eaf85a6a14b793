/*
 * Displays one database appointment: the constructor builds the XAML layout, then wraps the record
 * in its view model, which BaseContentPage notifies as the page appears and disappears.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Pages
{
    public partial class Appointment : BaseContentPage
    {
        public new ViewModels.Appointment? BindingContext
        {
            get => base.BindingContext as ViewModels.Appointment;
            set => base.BindingContext = value;
        }

        public Appointment(Databases.Models.Appointment appointment)
        {
            InitializeComponent();

            BindingContext = new ViewModels.Appointment(appointment);
        }
    }
}
