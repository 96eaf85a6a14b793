/*
 * Exception whose message joins a base message and a detail with one space.
 */
using System;
namespace Ixnovik.Exceptions
{
	public class MessageHandlerException : Exception
	{
		public MessageHandlerException(string baseMessage, string message) : base(baseMessage + " " + message)
		{
		}
	}
}
