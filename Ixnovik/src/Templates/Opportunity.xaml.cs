/*
 * Code-behind for a XAML data template; its constructor only loads the XAML-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class Opportunity : DataTemplate
    {
        public Opportunity()
        {
            InitializeComponent();
        }
    }
}
