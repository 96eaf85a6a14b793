/*
 * Exception marking a canceled login; it carries no message or data.
 */
using System;

namespace Ixnovik.Exceptions
{
	public class LoginCanceledException: Exception
	{
		public LoginCanceledException()
		{
		}
	}
}
