/*
 * Returns the first argument's text followed by the second's, putting the first in front, so
 * prepend(ab, cd) gives abcd.
 */
namespace CustomForms.Core.Expressions.StringFunctions
{
    public class Prepend : Expression
    {
        public Prepend(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var valueLeft = arguments[0].ToString();
            var valueRight = arguments[1].ToString();

            return valueLeft + valueRight;
        }
    }
}
