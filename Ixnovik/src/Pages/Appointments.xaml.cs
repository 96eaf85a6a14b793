/*
 * A list page whose data and behaviour all come from a view model created with no arguments.
 */
namespace Ixnovik.Pages
{
    public partial class Appointments : BaseListPage
    {
        public Appointments()
        {
            InitializeComponent();
            BindingContext = new ViewModels.Appointments();
        }
    }
}
