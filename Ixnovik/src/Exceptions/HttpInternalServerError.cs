/*
 * Exception signalling an HTTP 500 response, with no message or data.
 */
using System;

namespace Ixnovik.Exceptions
{
	public class HttpInternalServerError : Exception
	{
		public HttpInternalServerError()
		{
		}
	}
}
