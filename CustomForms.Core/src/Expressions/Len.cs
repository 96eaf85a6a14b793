/*
 * Returns a string's character count, or for any other value the length of its ToObjectArray
 * conversion, so "abc" gives 3 and a three-element array also gives 3.
 */
namespace CustomForms.Core.Expressions
{
    public class Len : Expression
    {
        public Len(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var value = arguments[0];
            var stringValue = value as string;

            if (stringValue != null)
                return stringValue.Length;

            var objArr = ToObjectArray(value);
            return objArr.Length;
        }
    }
}
