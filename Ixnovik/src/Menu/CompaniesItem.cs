/*
 * Companies menu entry: Id 3, an icon character, a localized title and no counter.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class CompaniesItem : Item
	{
		public CompaniesItem() : base()
		{
			base.Id = 3;
			base.Icon = "\uF1AD";
			base.Title = AppResources.CompaniesMenuItem;
		}
	}
}
