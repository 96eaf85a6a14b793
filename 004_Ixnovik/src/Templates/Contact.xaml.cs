using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    [XamlFilePath("Templates/Common/Contact.xaml")]
    public partial class Contact : DataTemplate
    {
        public Contact()
        {
            // Loads the Contact.xaml layout; without this call the template defines no content.
            InitializeComponent();
        }
    }
}
