/*
 * Sync menu entry: Id 8, an icon character, a localized title and no counter.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class SyncItem : Item
	{
		public SyncItem() : base()
		{
			base.Id = 8;
			base.Icon = "\uF2F1";
			base.Title = AppResources.SyncMenuItem;
		}
	}
}
