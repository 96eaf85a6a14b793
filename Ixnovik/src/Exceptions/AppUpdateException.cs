/*
 * Exception for app update failures, passing its message to the base.
 */
using System;

namespace Ixnovik.Exceptions
{
	public class AppUpdateException : Exception
	{
		public AppUpdateException(string message) : base(message)
		{
		}
	}
}
