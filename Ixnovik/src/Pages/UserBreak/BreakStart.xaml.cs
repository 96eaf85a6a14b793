/*
 * Loads the page's XAML and binds it to a new view model that takes no arguments; the page derives
 * directly from ContentPage.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels.UserBreak;
using Ixnovik.Events;

using Xamarin.Forms;

namespace Ixnovik.Pages.UserBreak
{
    public partial class BreakStart : ContentPage
    {
        public BreakStart()
        {
            InitializeComponent();

            BindingContext = new UserBreakStart();
        }
    }
}
