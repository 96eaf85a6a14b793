/*
 * Loads the page's XAML, then binds it to a view model that wraps the given opportunity model.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class Opportunity : BaseContentPage
    {
        /// <summary>
        /// Hides the base property so code reaches the typed view model directly; the as cast gives
        /// null on a type mismatch.
        /// </summary>
        new public Ixnovik.ViewModels.Opportunity BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.Opportunity;
            set => base.BindingContext = value;
        }

        public Opportunity(Databases.Models.Opportunity opportunity)
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.Opportunity(opportunity);
        }
    }
}
