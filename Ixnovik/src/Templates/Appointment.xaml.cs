/*
 * Code-behind for a XAML data template; the constructor loads its markup through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    public partial class Appointment : DataTemplate
    {
        public Appointment()
        {
            InitializeComponent();
        }
    }
}
