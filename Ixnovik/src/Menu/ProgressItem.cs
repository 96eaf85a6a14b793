/*
 * My progress menu entry: Id 7 (PROGRESS), an icon character and localized title.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class ProgressItem : Item
	{
		public ProgressItem() : base()
		{
			base.Id = 7;
			base.Icon = "\uF406";
			base.Title = AppResources.MyProgressMenuItem;
		}
	}
}
