/*
 * Appointments menu entry, Id 0; HasCounter is true, so MenuTemplateSelector gives it the badge
 * template.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Localization;

	public class AppointmentsItem : Item
	{
		public AppointmentsItem() : base()
		{
			base.Id = 0;
			base.Icon = "\uF073";
			base.Title = AppResources.AppointmentsMenuItem;
			base.HasCounter = true;
		}
	}
}
