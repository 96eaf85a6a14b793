/*
 * A popup that shows one message. The typed BindingContext returns null if the context holds
 * another type.
 */
namespace Ixnovik.Pages
{
    public partial class GenericPopup : BasePopupPage
    {
        /// <summary>
        /// Hides the base property so callers get the view model without a cast.
        /// </summary>
        public new ViewModels.GenericPopup BindingContext
        {
            get => base.BindingContext as ViewModels.GenericPopup;
            set => base.BindingContext = value;
        }

        public GenericPopup(string message)
        {
            InitializeComponent();
            BindingContext = new ViewModels.GenericPopup(message);
        }
    }
}
