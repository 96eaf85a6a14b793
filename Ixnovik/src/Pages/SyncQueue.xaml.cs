/*
 * Page code that loads its XAML layout, then sets a new sync-queue view model as its binding
 * context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncQueue : BaseListPage
    {
        public new ViewModels.SyncQueue BindingContext
        {
            // Gives null, rather than throwing, when the base context holds any other type.
            get => base.BindingContext as ViewModels.SyncQueue;
            set => base.BindingContext = value;
        }

        public SyncQueue() : base(null)
        {
            InitializeComponent();
            BindingContext = new ViewModels.SyncQueue();
        }
    }
}
