/*
 * Exception signalling empty user data, with no message or data.
 */
using System;

namespace Ixnovik.Exceptions
{
	public class UserDataEmptyException : Exception
	{
		public UserDataEmptyException()
		{
		}
	}
}
