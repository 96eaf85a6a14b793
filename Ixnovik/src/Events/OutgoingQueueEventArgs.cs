/*
 * Event payload carrying one outgoing queue record, set once at construction.
 */
using System;

using Ixnovik.Databases.Models;

namespace Ixnovik.Events
{
	public class OutgoingQueueEventArgs : EventArgs
	{
		public OutgoingQueue Item { get; private set; }

		public OutgoingQueueEventArgs(OutgoingQueue item)
		{
			Item = item;
		}
	}
}
