/*
 * Hands a single result or exception from one thread to another that blocks in Wait until Set or
 * SetError is called.
 */
using System;
using System.Threading;

namespace Ixnovik.Tasks
{
    public class AsyncReturn<T>
    {
        ManualResetEventSlim Event;
        T Value;
        Exception Error;

        public AsyncReturn()
        {
            Event = new ManualResetEventSlim();
        }

        public void Set(T value)
        {
            Value = value;
            // The value is stored before the event is set, so a woken waiter reads it.
            Event.Set();
        }

        public void SetError(Exception ex)
        {
            Error = ex;
            Event.Set();
        }

        /// <summary>
        /// The event stays set, so later calls return at once, and an error, whenever it was set,
        /// wins over a value.
        /// </summary>
        public T Wait()
        {
            Event.Wait();

            if (Error != null)
            {
                // little hack to replicate the same exception that would occur with synchronous execution
                throw new AggregateException(Error);
            }

            return Value;
        }
    }
}
