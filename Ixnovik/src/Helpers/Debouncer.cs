/*
 * Delays a callback until Set has not been called for DebounceTime. Each Set replaces the pending
 * timer, and the callback receives this Debouncer as its state.
 */
using System;
using System.Threading;

namespace Ixnovik.Helpers
{
    public class Debouncer : IDisposable
    {
        private readonly object lockObject = new object();

        private Action<object> Callback { get; set; }
        private TimeSpan DebounceTime { get; set; }
        private Timer Timer { get; set; }

        public Debouncer(Action<object> callback, TimeSpan debounceTime)
        {
            Callback = callback;
            DebounceTime = debounceTime;
        }

        public void Set()
        {
            lock (lockObject)
            {
                Timer?.Dispose();
                Timer = new Timer(LocalCallback, this, DebounceTime, DebounceTime);
            }
        }

        /// <summary>
        /// The timer is disposed before calling back so that its period cannot cause a second run.
        /// The callback itself runs outside the lock.
        /// </summary>
        private void LocalCallback(object state)
        {
            lock (lockObject)
            {
                Timer?.Dispose();
                Timer = null;
            }

            Callback(state);
        }

        public void Dispose()
        {
            lock (lockObject)
            {
                Timer?.Dispose();
            }
        }
    }
}
