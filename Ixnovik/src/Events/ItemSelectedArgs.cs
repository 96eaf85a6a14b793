/*
 * Event payload carrying whichever object was selected, untyped and set once.
 */
using System;
namespace Ixnovik.Events
{
	public class ItemSelectedArgs : EventArgs
	{
		public object ItemSelected {get; private set;}
		public ItemSelectedArgs(object item)
		{
			ItemSelected = item;
		}
	}
}
