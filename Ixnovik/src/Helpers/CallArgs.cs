/*
 * Event argument types for the stages of a call, each recording in When the local time at which it
 * was constructed.
 */
using System;

namespace Ixnovik.Helpers
{
    public abstract class CallArgs : EventArgs
    {
        public DateTime When { get; private set; }

        public CallArgs()
        {
            this.When = DateTime.Now;
        }
    }

    public class IncomingArgs : CallArgs
    {
    }

    public class RingingArgs : CallArgs
    {
    }

    public class InCallArgs : CallArgs
    {
    }

    public class HangupArgs : CallArgs
    {

    }
}
