/*
 * Abstract base of every menu entry. The constants name the Ids, 0 through 10, that subclasses
 * assign. Subclasses fill Id, Title, Icon and HasCounter in their constructors through the
 * protected setters. Count is the only value settable from outside, and it starts at 0.
 */
namespace Ixnovik.Menu
{
	using Xamarin.Forms;

	public abstract class Item : BindableObject
	{
		public const int APPOINTMENTS = 0;
		public const int SUGGESTIONS  = 1;
		public const int ACTIVITIES   = 2;
		public const int COMPANIES    = 3;
		public const int MAP          = 4;
		public const int SETTINGS     = 5;
        public const int CHAT_CHANNELS = 6;
        public const int PROGRESS = 7;
        public const int SYNC = 8;
        public const int SUPPORT = 9;
		public const int REFUSED	  = 10;

		#region Properties

		public int Id { get; protected set; }
		public string Title { get; protected set; }
		public string Icon { get; protected set; }
		public bool HasCounter { get; protected set; }

		private int _count;
		public int Count { 
			get 
			{
				return this._count;
			} 
			set
			{
				// Every set raises the Count notification, even when the value is unchanged, so a
				// bound badge refreshes.
				this._count = value;

				base.OnPropertyChanged("Count");
			}
		}

		#endregion Properties
	}
}
