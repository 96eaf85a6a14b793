using System;
using System.Threading.Tasks;

namespace Ixnovik
{
    /// <summary>
    /// Runs an async method from synchronous code and waits for it. The task runs on the thread
    /// pool, so awaits inside it never need the (blocked) caller's context.
    /// </summary>
    public static class AsyncHelper
    {
        public static T RunSync<T>(Func<Task<T>> func) => Task.Run(func).GetAwaiter().GetResult();

        public static void RunSync(Func<Task> func) => Task.Run(func).GetAwaiter().GetResult();
    }
}
