/*
 * Runs an optional pre-step, a main step and an optional post step, all supplied by the caller,
 * and routes failures to OnError handlers. Execute is fire-and-forget, so callers cannot await it.
 */
using System;
using System.Threading.Tasks;

namespace Ixnovik.Tasks
{
    public class AsyncTask
    {
        /// <summary>
        /// These are tasks, not delegates, so Execute only awaits them and never starts their work.
        /// </summary>
        protected Task<bool> PreExecuteCallback { get; set; }
        protected Task<bool> ExecuteCallback { get; set; }
        protected Action PostExecuteCallback { get; set; }

        public event Func<Exception, bool> OnError;

        public AsyncTask(Task<bool> executeCallback)
        {
            this.ExecuteCallback = executeCallback;
        }

        public AsyncTask(Task <bool> preExecuteCallback, Task<bool> executeCallback) : this(executeCallback)
        {
            this.PreExecuteCallback = preExecuteCallback;
        }

        public AsyncTask(Task<bool> preExecuteCallback, Task<bool> executeCallback, Action postExecuteCallback) : this(preExecuteCallback, executeCallback)
        {
            this.PostExecuteCallback = postExecuteCallback;
        }

        protected virtual async Task<bool> OnPreExecute()
        {
            // With no pre-step this returns true and the main step runs.
            return PreExecuteCallback == null || await PreExecuteCallback;
        }

        public async void Execute()
        {
            try
            {
                var preExecuted = await this.OnPreExecute();
                // A false pre-step skips the main step and the post step; a failed one is an error.
                if (!preExecuted) return;
                await this.ExecuteCallback;
            }
            catch (AggregateException ex)
            {
                // With no handler attached, an AggregateException ends Execute here and the post
                // step is skipped. Handle rethrows any inner exception for which the handler
                // returns false.
                if (this.OnError == null) return;
                ex.Handle(this.OnError);
            }
            catch (Exception ex)
            {
                // Other exceptions go to the handler if there is one, and the post step still
                // runs.
                this.OnError?.Invoke(ex);
            }
            this.OnPostExecute();
        }

        protected virtual void OnPostExecute()
        {
            PostExecuteCallback?.Invoke();
        }
    }
}
