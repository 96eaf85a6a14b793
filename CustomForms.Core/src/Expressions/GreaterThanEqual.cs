/*
 * Numeric greater-or-equal on two arguments parsed as doubles from their string forms, so 5 and
 * "5.0" compare as equal and yield true; null or unparseable input yields false.
 */
namespace CustomForms.Core.Expressions
{
    public class GreaterThanEqual : Expression
    {
        public GreaterThanEqual(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var isValidLeft = double.TryParse(arguments[0]?.ToString(), out var left);
            var isValidRight = double.TryParse(arguments[1]?.ToString(), out var right);

            if (!isValidLeft || !isValidRight)
                return false;

            return left >= right;
        }
    }
}
