/*
 * A settings page whose view model is created with no arguments when the page is built.
 */
namespace Ixnovik.Pages
{
    public partial class Settings : BaseContentPage
    {
        public Settings()
        {
            InitializeComponent();
            BindingContext = new ViewModels.Settings();
        }
    }
}
