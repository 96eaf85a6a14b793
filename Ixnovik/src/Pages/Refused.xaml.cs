/*
 * A list page whose view model receives the same optional selection callback that the base list
 * page gets.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;
using Ixnovik.Events;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class Refused : BaseListPage
    {
        new public Ixnovik.ViewModels.Refused BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.Refused;
            set => base.BindingContext = value;
        }

        /// <summary>
        /// onItemSelected defaults to null and is handed to both the base constructor and the view
        /// model.
        /// </summary>
        public Refused(OnItemSelected onItemSelected = null) : base(onItemSelected)
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.Refused(onItemSelected);
        }
    }
}
