using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Templates/Calendr/Suggestion.xaml")]
    public partial class Suggestion : DataTemplate
    {
        public Suggestion()
        {
            // Builds the cell from Suggestion.xaml. App resources must define FontAwesome and
            // Label.Detail.Small.White, and items must expose CompanyName.
            InitializeComponent();
        }
    }
}
