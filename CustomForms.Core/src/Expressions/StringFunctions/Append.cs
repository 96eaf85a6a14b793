/*
 * Returns the second argument's text followed by the first's, appending the first to the second,
 * so append(cd, ab) gives abcd.
 */
namespace CustomForms.Core.Expressions.StringFunctions
{
    public class Append : Expression
    {
        public Append(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var valueLeft = arguments[0].ToString();
            var valueRight = arguments[1].ToString();

            return valueRight + valueLeft;
        }
    }
}
