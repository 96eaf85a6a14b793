/*
 * Returns the evaluated child values as a new array with null entries removed, keeping their
 * order; with all-null or no children it is empty.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class Collect : Expression
    {
        public Collect(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var filtered = arguments.Where(item => item != null);
            return filtered.ToArray();
        }
    }
}
