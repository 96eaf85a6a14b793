using CustomForms.Core.Messages;
using Newtonsoft.Json.Linq;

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
            // expression's result.
            var functionCall = new MacroCallMessage(this, FormContext, arguments);
            var result = functionCall.WaitResponse();
            return result;
        }
    }
}
