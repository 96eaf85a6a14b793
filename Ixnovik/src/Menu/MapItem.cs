namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class MapItem : Item
	{
		public MapItem() : base()
		{
			base.Id = 4;
			base.Icon = "\uF279";
			base.Title = AppResources.MapMenuItem;
		}
	}
}
