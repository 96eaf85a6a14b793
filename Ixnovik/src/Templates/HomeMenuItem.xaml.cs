/*
 * Code-behind for a XAML data template; the constructor loads its markup via InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class HomeMenuItem : DataTemplate
    {
        public HomeMenuItem()
        {
            InitializeComponent();
        }
    }
}
