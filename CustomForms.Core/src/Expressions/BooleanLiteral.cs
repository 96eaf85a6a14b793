/*
 * Constant leaf node: the token is converted to bool once at construction, and Evaluate returns
 * that stored value for any key.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CustomForms.Core.Expressions
{
    public class BooleanLiteral : Node
    {
        private bool Value { get; set; }

        public BooleanLiteral(Context context, JToken token) : base(context, token)
        {
            Value = Convert.ToBoolean(token);
        }

        public override object Evaluate(string key)
        {
            return Value;
        }
    }
}
