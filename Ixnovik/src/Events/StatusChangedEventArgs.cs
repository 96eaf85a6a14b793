/*
 * Two event payloads: progress built on a status message, and the title, message and OK label for
 * an alert.
 */
using System;

namespace Ixnovik.Events
{
	public class ProgressEventArgs : StatusEventArgs
	{
		public double Progress {get; private set;}
		public ProgressEventArgs(string message, double progress) : base(message)
		{
			// NaN, as from 0.0/0.0, is stored as 0, so listeners never see NaN.
			if (Double.IsNaN(progress))
			{
				Progress = 0;
			}
			else
			{
				Progress = progress;
			}
		}
	}

	public class AlertEventArgs : EventArgs
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string OkLabel { get; set; }
	}
}
