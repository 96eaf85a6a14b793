/*
 * Loads the page's XAML and binds it to a view model created from the break info passed to the
 * constructor.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels.UserBreak;
using Ixnovik.Events;

using Xamarin.Forms;

namespace Ixnovik.Pages.UserBreak
{
    public partial class BreakStop : ContentPage
    {
        public BreakStop(Databases.Models.UserBreakInfo breakInfo)
        {
            InitializeComponent();

            BindingContext = new UserBreakStop(breakInfo);
        }
    }
}
