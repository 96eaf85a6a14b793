/*
 * Settings menu entry: Id 5, an icon character, a localized title and no counter.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class SettingsItem : Item
	{
		public SettingsItem() : base()
		{
			base.Id = 5;
			base.Icon = "\uF013";
			base.Title = AppResources.SettingsMenuItem;
		}
	}
}
