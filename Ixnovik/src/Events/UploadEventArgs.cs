/*
 * Upload progress snapshot holding bytes written, total length and status, fixed at construction.
 */
using System;
using static Ixnovik.Constants.HTTP;

namespace Ixnovik.Events
{
	public class UploadEventArgs : EventArgs
	{
		public long TotalWrite { get; private set; }
		public long ContentLength { get; private set; }
		public UploadStatus Status { get; private set; }

		/// <summary>
		/// Takes the total length before the bytes written.
		/// </summary>
		public UploadEventArgs(long contentLength, long totalWrite, UploadStatus status)
		{
			ContentLength = contentLength;
			TotalWrite = totalWrite;
			Status = status;
		}
	}
}
