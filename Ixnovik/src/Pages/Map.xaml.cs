/*
 * Loads the map page's XAML and binds it to a freshly created view model that takes no arguments.
 */
using Ixnovik.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Ixnovik.Pages
{
    public partial class Map : BaseContentPage
    {
        new public Ixnovik.ViewModels.Map BindingContext
        {
            // Typed binding context; null if another type was assigned.
            get => base.BindingContext as Ixnovik.ViewModels.Map;
            set => base.BindingContext = value;
        }

        public Map()
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.Map();
        }
    }
}
