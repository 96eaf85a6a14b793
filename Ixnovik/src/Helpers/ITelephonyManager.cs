using System;
using System.Threading.Tasks;

namespace Ixnovik.Helpers
{
    public interface ITelephonyManager
    {
        /// <summary>
        /// Is the app able to place calls (always true on iOS, uses CAN_MAKE_CALLS on Android)
        /// </summary>
        Task<bool> IsCallPermited();

        /// <summary>
        /// Makes the call using the OS natively
        /// </summary>
        void MakeCall(string phoneNumber);

        /// <summary>
        /// Starts system wide monitoring of incoming, outgoing and hangup calls, responsible to register the start and finish of the call,
        /// has no way to measure the actual time of the ringing or in conversation state, and could raise a lot of events on some systems,
        /// be careful about performance.
        /// </summary>
        void StartMonitoring();
        /// <summary>
        /// Pairs with StartMonitoring.
        /// </summary>
        void StopMonitoring();
        /// <summary>
        /// The four events follow the call from incoming through ringing and in-call to hangup;
        /// none of them gives accurate ringing or talk time.
        /// </summary>
        event EventHandler<IncomingArgs> Incoming;
        event EventHandler<RingingArgs> Ringing;
        event EventHandler<InCallArgs> InCall;
        event EventHandler<HangupArgs> Hangup;
    }
}
