/*
 * A popup for one suggestion record. The typed BindingContext gives callers the view model without
 * a cast, or null if the context holds another type.
 */
namespace Ixnovik.Pages
{
    public partial class Suggestion : BasePopupPage
    {
        public new ViewModels.Suggestion BindingContext
        {
            get => base.BindingContext as ViewModels.Suggestion;
            set => base.BindingContext = value;
        }

        public Suggestion(Databases.Models.Suggestion suggestion)
        {
            InitializeComponent();
            BindingContext = new ViewModels.Suggestion(suggestion);
        }
    }
}
