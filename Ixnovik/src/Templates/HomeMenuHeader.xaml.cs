/*
 * Code-behind for a XAML data template, built from its markup when the constructor calls
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class HomeMenuHeader : DataTemplate
    {
        public HomeMenuHeader()
        {
            InitializeComponent();
        }
    }
}
