/*
 * Numeric less-than on two arguments parsed as doubles from their string forms; null or text such
 * as abc yields false, so neither abc < 1 nor 1 < abc holds.
 */
namespace CustomForms.Core.Expressions
{
    public class LessThan : Expression
    {
        public LessThan(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var isValidLeft = double.TryParse(arguments[0]?.ToString(), out var left);
            var isValidRight = double.TryParse(arguments[1]?.ToString(), out var right);

            if (!isValidLeft || !isValidRight)
                return false;

            return left < right;
        }
    }
}
