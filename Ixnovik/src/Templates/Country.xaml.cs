/*
 * Code-behind for a XAML data template whose constructor loads the markup via InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class Country : DataTemplate
    {
        public Country()
        {
            InitializeComponent();
        }
    }
}
