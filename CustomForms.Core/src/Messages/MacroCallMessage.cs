/*
 * Turns a raw argument array into a trigger call: the first element names a handler in the
 * context's Triggers, and the remaining elements are passed to it. WaitResponse runs the handler
 * and reports success as a boolean instead of throwing.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CustomForms.Core.Messages
{
    public class MacroCallMessage
    {
        public object[] Arguments { get; private set; }

        public Context FormContext { get; private set; }

        public string Function { get; private set; }

        public MacroCallMessage(object sender, Context context, object[] arguments)
        {
            if (arguments.Length < 1)
            {
                throw new System.ArgumentException("arguments should contain at least one element");
            }
            // The name must be a string, or the cast throws. For ["sign", "a", 1], Function is
            // "sign" and Arguments is ["a", 1].
            Function = (string)arguments[0];
            FormContext = context;

            if (arguments.Length > 1)
            {
                Arguments = arguments.Skip(1).ToArray();
            }
            else
            {
                Arguments = new object[] { };
            }
        }

        public async Task<bool> WaitResponse()
        {
            var output = false;
            try
            {
                // An unknown name throws KeyNotFoundException. That exception, like any the
                // handler throws, lands in the catch, is tracked, and leads to false.
                var trigger = FormContext.Triggers[Function];
                await trigger.Handle(Arguments);
                output = true;
            }
            catch (System.Exception exception)
            {
                Debug.WriteLine("Triggers: trigger " + Function + " not found.");
                Helpers.ExceptionTracker.Track(exception);
            }
            return output;
        }
    }
}
