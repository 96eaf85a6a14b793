/*
 * Code-behind for a XAML data template whose markup is compiled at build time, then loaded by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Suggestion : DataTemplate
    {
        public Suggestion()
        {
            InitializeComponent();
        }
    }
}
