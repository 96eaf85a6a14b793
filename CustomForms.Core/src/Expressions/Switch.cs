/*
 * Walks condition and value pairs in order and returns the value of the first pair whose condition
 * converts to true, or null when none does.
 */
using System;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class Switch : Expression
    {
        public Switch(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Evaluate(string key)
        {
            foreach (var node in Children)
            {
                // For a literal pair the value node is evaluated only once its condition is true,
                // so values of failed branches are never computed.
                if (node is PlainArray)
                {
                    var arr = (PlainArray)node;
                    var cond = arr.Children[0].Evaluate(key);
                    if (Convert.ToBoolean(cond))
                    {
                        return arr.Children[1].Evaluate(key);
                    }
                    continue;
                }

                // Any other child must evaluate to an object[] holding condition then value; a
                // different result fails the cast.
                var branch = (object[])node.Evaluate(key);
                if (Convert.ToBoolean(branch[0]))
                {
                    return branch[1];
                }
            }

            return null;
        }

        public override object Apply(string key, params object[] arguments)
        {
            // We'll never reach this
            throw new InvalidOperationException();
        }
    }
}
