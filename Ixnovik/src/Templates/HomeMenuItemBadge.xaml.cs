/*
 * Code-behind for a XAML data template, whose constructor calls InitializeComponent to load the
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class HomeMenuItemBadge : DataTemplate
    {
        public HomeMenuItemBadge()
        {
            InitializeComponent();
        }
    }
}
