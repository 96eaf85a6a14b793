using CustomForms.Core.Messages;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace CustomForms.Core.Expressions
{
    public class Call : Expression
    {
        public Call(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            // Evaluation blocks on WaitResponse, and whatever the message returns becomes the
            // expression's result. It runs on the thread pool, so a handler that awaits does not
            // wait for a UI thread that is blocked here.
            var functionCall = new MacroCallMessage(this, FormContext, arguments);
            var result = Task.Run(functionCall.WaitResponse).GetAwaiter().GetResult();
            return result;
        }
    }
}
