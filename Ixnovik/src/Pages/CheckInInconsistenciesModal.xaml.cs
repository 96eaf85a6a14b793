/*
 * A popup whose view model is built from an appointment view model, not from a database record.
 */
namespace Ixnovik.Pages
{
    public partial class CheckInInconsistenciesModal : BasePopupPage
    {
        public CheckInInconsistenciesModal(ViewModels.Appointment appointment)
        {
            InitializeComponent();
            BindingContext = new ViewModels.CheckInInconsistenciesModal(appointment);
        }
    }
}
