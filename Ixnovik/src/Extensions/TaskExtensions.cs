/*
 * Re-exposes a Task<T> as a Task<IEnumerable> through a TaskCompletionSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixnovik.Extensions
{
	public static class TaskExtensions
	{
		public static Task<IEnumerable> ToEnumerable<T>(this Task<T> task) where T: new()
		{
			TaskCompletionSource<IEnumerable> tcs = new TaskCompletionSource<IEnumerable>();

			task.ContinueWith(arg => {
				if (arg.IsFaulted)
				{
					// Passes on the inner exceptions, not the AggregateException, so awaiting the
					// new task rethrows the original error.
					tcs.SetException(arg.Exception.InnerExceptions);
					return;
				}
				if (arg.IsCanceled)
				{
					tcs.SetCanceled();
					return;
				}
				
				T result = arg.Result;
				// A result that isn't IEnumerable, such as a single model, completes the task with
				// null.
				tcs.TrySetResult(result as IEnumerable);
				
			});

			return tcs.Task;
		}
    }
}
