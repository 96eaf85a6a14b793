/*
 * Download progress snapshot whose byte counts and status are set once in the constructor and
 * read-only afterwards.
 */
using System;
using static Ixnovik.Constants.HTTP;

namespace Ixnovik.Events
{
	public class DownloadEventArgs : EventArgs
	{
		public long TotalRead { get; private set; }
		public long ContentLength { get; private set; }
		public DownloadStatus Status { get; private set; }

		/// <summary>
		/// Takes the total length first, then the bytes read.
		/// </summary>
		public DownloadEventArgs(long contentLength, long totalRead, DownloadStatus status)
		{
			ContentLength = contentLength;
			TotalRead = totalRead;
			Status = status;
		}
	}
}
