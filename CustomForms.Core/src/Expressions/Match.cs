/*
 * Tests the second argument's string form against the regular expression given as the first; a
 * null value yields false, and unanchored patterns match anywhere, so b matches abc.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class Match : Expression
    {
        public Match(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var ex = new Regex(arguments[0].ToString());

            var val = arguments[1];

            if (val == null)
                return false;

            return ex.IsMatch(val.ToString());
        }
    }
}
