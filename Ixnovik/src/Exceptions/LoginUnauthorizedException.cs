/*
 * Unauthorized-login exception whose text lives in its own Message property.
 */
using System;

namespace Ixnovik.Exceptions
{
	public class LoginUnauthorizedException : Exception
	{
		public string Message {get; private set;}
		public LoginUnauthorizedException(string message)
		{
			Message = message;
		}
	}
}
