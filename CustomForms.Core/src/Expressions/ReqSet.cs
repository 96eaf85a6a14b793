/*
 * Reports whether its one required argument is set: a string counts only when non-empty, any other
 * value when non-null, so an empty string gives false and 0 gives true.
 */
using CustomForms.Core.Extensions;

namespace CustomForms.Core.Expressions
{
    public class ReqSet : Expression
    {
        public ReqSet(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            if (arguments.Length != 1)
            {
                throw new System.ArgumentException("arguments");
            }

            if (arguments[0] is string)
            {
                return !string.IsNullOrEmpty((string)arguments[0]);
            }

            return arguments[0] != null;
        }
    }
}
