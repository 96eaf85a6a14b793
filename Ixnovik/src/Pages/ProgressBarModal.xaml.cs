/*
 * A page that shows a message with progress. Callers reach its view model through the typed
 * BindingContext, which is null if the context holds any other type.
 */
namespace Ixnovik.Pages
{
    public partial class ProgressBarModal : BaseContentPage
    {
        public new ViewModels.ProgressBarModal BindingContext
        {
            get => base.BindingContext as ViewModels.ProgressBarModal;
            set => base.BindingContext = value;
        }

        public ProgressBarModal(string message)
        {
            InitializeComponent();
            BindingContext = new ViewModels.ProgressBarModal(message);
        }
    }
}
