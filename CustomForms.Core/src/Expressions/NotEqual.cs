/*
 * Negates AreEqual for two arguments, except that a null on either side always yields false, so
 * null is never reported as unequal to anything.
 */
namespace CustomForms.Core.Expressions
{
    public class NotEqual : Expression
    {
        public NotEqual(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var left = arguments[0];
            var right = arguments[1];

            if (left == null || right == null)
                return false;

            return !AreEqual(left, right);
        }
    }
}
