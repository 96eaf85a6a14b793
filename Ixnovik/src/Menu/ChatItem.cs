/*
 * Chat menu entry, Id 6; its icon is a name and its title an unlocalized literal.
 */
namespace Ixnovik.Menu
{
	public class ChatItem : Item
	{
		public ChatItem() : base()
		{
			base.Id = 6;
            base.Icon = "ic_menu_chat";
			base.Title = "Chat";
			base.HasCounter = false;
		}
	}
}
