/*
 * Code-behind for a DataTemplate whose XAML is compiled at build time and loaded when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Note : DataTemplate
    {
        public Note()
        {
            InitializeComponent();
        }
    }
}
