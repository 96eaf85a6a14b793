/*
 * Refused menu entry, Id 10 taken from Item.REFUSED; HasCounter is true, so it gets the badge
 * template.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class RefusedItem : Item
	{
		public RefusedItem() : base()
		{
			base.Id = Item.REFUSED;
			base.Icon = "\uF15C";
			base.Title = AppResources.RefusedMenuItem;
			base.HasCounter = true;
		}
	}
}
