/*
 * Node for a JSON null token; it evaluates to null for every key.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class NullLiteral : Node
    {
        public NullLiteral(Context context, JToken token) : base(context, token)
        {
        }

        public override object Evaluate(string key)
        {
            return null;
        }
    }
}
