/*
 * Code-behind for a XAML data template; InitializeComponent in the constructor builds the template
 * from markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class DefaultGroupHeader : DataTemplate
    {
        public DefaultGroupHeader()
        {
            InitializeComponent();
        }
    }
}
