/*
 * Code-behind for a XAML data template compiled at build time; its constructor only loads the
 * XAML-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncQueue : DataTemplate
    {
        public SyncQueue()
        {
            InitializeComponent();
        }
    }
}
