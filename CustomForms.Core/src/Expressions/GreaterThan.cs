/*
 * Compares two arguments numerically as doubles parsed from their string forms, so 10 > 9 holds
 * even for the strings "10" and "9"; a null or unparseable argument makes the result false rather
 * than throwing.
 */
namespace CustomForms.Core.Expressions
{
    public class GreaterThan : Expression
    {
        public GreaterThan(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var isValidLeft = double.TryParse(arguments[0]?.ToString(), out var left);
            var isValidRight = double.TryParse(arguments[1]?.ToString(), out var right);

            if (!isValidLeft || !isValidRight)
                return false;

            return left > right;
        }
    }
}
