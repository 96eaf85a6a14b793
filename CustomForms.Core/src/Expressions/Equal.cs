using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class Equal : Expression
    {
        public Equal(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            // At least two arguments are required, and any beyond the second are ignored.
            object one = arguments[0];
            object two = arguments[1];

            // Null on either side gives false, even when both are null.
            if (one == null || two == null) return false;
            // Type-sensitive apart from integer sizes, so a boxed int 1 and a float 1 compare unequal.
            return AreEqual(one, two);
        }
    }
}
