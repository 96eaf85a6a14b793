using System;

namespace Ixnovik.Events
{
	/// <summary>
	/// Event data holding one status message, fixed after construction.
	/// </summary>
	public class StatusEventArgs : EventArgs
	{
		public string Message { get; private set; }
		/// <summary>
		/// A null message is stored unchanged.
		/// </summary>
		public StatusEventArgs(string message) => Message = message;
	}
}
