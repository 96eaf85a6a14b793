/*
 * Chooses row templates for a Xamarin.Forms list: LoadingItem entries get one Loading template
 * built at construction, and all other items get the caller's template.
 */
using Ixnovik.Abstractions.Items;
using Ixnovik.Templates;
using Xamarin.Forms;

namespace Ixnovik.TemplateSelectors
{
    public class InfiniteListSelector : DataTemplateSelector
    {
        private readonly DataTemplate itemTemplate;
        private readonly DataTemplate loadingTemplate;

        public InfiniteListSelector(DataTemplate template)
        {
            itemTemplate = template;
            loadingTemplate = new Loading();
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The type test also matches subclasses, and a null item falls through to the item
            // template.
            if (item is LoadingItem)
                return loadingTemplate;

            return itemTemplate;
        }
    }
}
