/*
 * Menu header entry with Id -1, outside the Item constants. It copies AppConfig.User once at
 * construction, while UserPicture rebuilds the picture URL from AppConfig.GlobalUserId on every
 * read.
 */
namespace Ixnovik.Menu
{
	using Ixnovik.Databases.Models;

	public class HeaderItem : Item
	{
		public string UserPicture
		{
			get
			{
				string endpoint = "/mobile/user_picture/";

				return $"https://crm.example{endpoint}{AppConfig.GlobalUserId}";
			}
		}

		public User User { get; private set;  }

		public HeaderItem() : base()
		{
			base.Id = -1;

			this.GetUserData();
		}

		private void GetUserData()
		{
			User = AppConfig.User;

			OnPropertyChanged("User");
		}
	}
}
