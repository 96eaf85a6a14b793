/*
 * Exception marking an invalid PIN, with no message or data.
 */
using System;

namespace Ixnovik.Exceptions
{
	public class PinInvalidException : Exception
	{
		public PinInvalidException()
		{
		}
	}
}
