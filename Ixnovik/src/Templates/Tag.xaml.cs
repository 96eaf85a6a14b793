/*
 * Code-behind for a DataTemplate whose XAML markup is loaded by the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class Tag : DataTemplate
    {
        public Tag()
        {
            InitializeComponent();
        }
    }
}
