/*
 * Picks the row template for each menu entry, and the order of checks matters. Anything that is
 * not an Item gets the plain template. A HeaderItem gets the header template before HasCounter is
 * looked at. Counted entries get the badge template, and the rest get the plain one.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Templates;
	using Xamarin.Forms;

	public class MenuTemplateSelector : DataTemplateSelector
	{
		private readonly DataTemplate homeItem;
		private readonly DataTemplate homeBadgeItem;
		private readonly DataTemplate headerItem;

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var menuItem = item as Item;

			if (menuItem is null)
			{
				return homeItem;
			}

			if (menuItem is HeaderItem)
			{
				return headerItem;
			}

			if (menuItem.HasCounter)
			{
				return homeBadgeItem;
			}

			return homeItem;
		}

		/// <summary>
		/// The three templates are built once here and reused for every row.
		/// </summary>
		public MenuTemplateSelector()
		{
			this.homeItem = new HomeMenuItem();
			this.headerItem = new HomeMenuHeader();
			this.homeBadgeItem = new HomeMenuItemBadge();
		}
	}
}
