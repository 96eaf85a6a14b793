/*
 * Code-behind for a XAML data template, whose constructor builds its content by calling
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class AppointmentsGroup : DataTemplate
    {
        public AppointmentsGroup()
        {
            InitializeComponent();
        }
    }
}
