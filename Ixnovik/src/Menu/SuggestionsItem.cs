/*
 * Suggestions menu entry, Id 1; HasCounter is true, so it shows with the badge template.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class SuggestionsItem : Item
	{
		public SuggestionsItem() : base()
		{
			base.Id = 1;
			base.Icon = "\uF0EB";
			base.Title = AppResources.SuggestionsMenuItem;
			base.HasCounter = true;
		}
	}
}
