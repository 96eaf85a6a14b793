/*
 * A report page for one phone-call record. All of its behaviour lives in the view model created
 * here.
 */
namespace Ixnovik.Pages
{
    public partial class PhoneCallReport : BaseContentPage
    {
        public PhoneCallReport(Databases.Models.PhoneCall phoneCall)
        {
            InitializeComponent();
            BindingContext = new ViewModels.PhoneCallReport(phoneCall);
        }
    }
}
