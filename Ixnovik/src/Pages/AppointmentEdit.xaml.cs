/*
 * An appointment edit page with two constructors. Both build the same XAML and differ only in
 * whether the view model is also given a company.
 */
namespace Ixnovik.Pages
{
    public partial class AppointmentEdit : BaseContentPage
    {
        /// <summary>
        /// The view model is built from the appointment alone.
        /// </summary>
        public AppointmentEdit(Databases.Models.Appointment appointment)
        {
            InitializeComponent();
            BindingContext = new ViewModels.AppointmentEdit(appointment);
        }

        public AppointmentEdit(Databases.Models.Appointment appointment, Databases.Models.Company company)
        {
            InitializeComponent();
            BindingContext = new ViewModels.AppointmentEdit(appointment, company);
        }
    }
}
