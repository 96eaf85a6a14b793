/*
 * A list page whose view model gets the selection callback and an optional set of form names to
 * leave out.
 */
using System.Collections.Generic;

using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;
using Ixnovik.Events;

using Xamarin.Forms;

namespace Ixnovik.Pages
{
    public partial class CustomForms : BaseListPage
    {
        new public Ixnovik.ViewModels.CustomForms BindingContext
        {
            get => base.BindingContext as Ixnovik.ViewModels.CustomForms;
            set => base.BindingContext = value;
        }

        /// <summary>
        /// The callback goes to both the base list page and the view model; either argument may be
        /// null and is passed on as null.
        /// </summary>
        public CustomForms(OnItemSelected onItemSelected = null, IEnumerable<string> formsToExclude = null) : base(onItemSelected)
        {
            InitializeComponent();

            BindingContext = new Ixnovik.ViewModels.CustomForms(onItemSelected, formsToExclude);
        }
    }
}
