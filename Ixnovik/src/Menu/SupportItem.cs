/*
 * Support menu entry: Id 9 (SUPPORT), an icon character and localized title, without a counter.
 */
namespace Ixnovik.Menu
{
    using Ixnovik.Localization;

    public class SupportItem : Item
    {
        public SupportItem() : base()
        {
            base.Id = 9;
            base.Icon = "\uF82D";
            base.Title = AppResources.SupportMenuItem;
        }
    }
}
