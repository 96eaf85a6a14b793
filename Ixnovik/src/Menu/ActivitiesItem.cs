/*
 * Activities menu entry: Id 2 (ACTIVITIES), an icon character and localized title.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class ActivitiesItem : Item
	{
		public ActivitiesItem() : base()
		{
			base.Id = 2;
			base.Icon = "\uF0CA";
			base.Title = AppResources.ActivitiesMenuItem;
		}
	}
}
