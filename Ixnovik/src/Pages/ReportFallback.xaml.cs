/*
 * A page built for one appointment database record. All of its behaviour lives in the view model
 * created here.
 */
namespace Ixnovik.Pages
{
    public partial class ReportFallback : BaseContentPage
    {
        public ReportFallback(Databases.Models.Appointment appointment)
        {
            InitializeComponent();
            BindingContext = new ViewModels.ReportFallback(appointment);
        }
    }
}
