/*
 * Base for list pages; its BindingContext narrows the typed context to BaseList, reading null for
 * any other view model.
 */
using Ixnovik.Events;
using Ixnovik.ViewModels;

namespace Ixnovik.Pages
{
    public abstract class BaseListPage : BaseContentPage
    {
        public BaseListPage(OnItemSelected? onItemSelected = null) { }    

        public new BaseList? BindingContext
        {
            get => base.BindingContext as BaseList;
            set => base.BindingContext = value;
        }
    }
}
