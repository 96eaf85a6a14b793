/*
 * Suggestions list page with no selection callback: both the base page and the Suggestions view
 * model are built without one.
 */
using Ixnovik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Pages
{
    public partial class Suggestions : BaseListPage
    {
        public new ViewModels.Suggestions? BindingContext
        {
            get => base.BindingContext as ViewModels.Suggestions;
            set => base.BindingContext = value;
        }

        public Suggestions() : base()
        {
            InitializeComponent();

            BindingContext = new ViewModels.Suggestions(null);
        }
    }
}
