/*
 * Exception for publishing failures, passing its message to the base.
 */
using System;

namespace Ixnovik.Exceptions
{
	public class PublishingException : Exception
	{
		public PublishingException(string message) : base(message)
		{
		}
	}
}
