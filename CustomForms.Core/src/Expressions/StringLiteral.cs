/*
 * Holds the raw text of a string token that Factory did not recognise as a variable, returned
 * unchanged for every key.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class StringLiteral : Node
    {
        private string Value { get; set; }

        public StringLiteral(Context context, JToken token) : base(context, token)
        {
            Value = token.ToString();
        }

        public override object Evaluate(string key)
        {
            return Value;
        }
    }
}
