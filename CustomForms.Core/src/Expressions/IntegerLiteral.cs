/*
 * Holds an integer token converted to int once at construction; every evaluation returns that
 * value, whatever the key.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class IntegerLiteral : Node
    {
        private int Value { get; set; }

        public IntegerLiteral(Context context, JToken token) : base(context, token)
        {
            Value = token.ToObject<int>();
        }

        public override object Evaluate(string key)
        {
            return Value;
        }
    }
}
