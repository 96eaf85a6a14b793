/*
 * Returns the first element of its one argument, as converted by ToObjectArray, or null when that
 * array is empty; any other argument count throws an ArgumentException.
 */
using System.Linq;

namespace CustomForms.Core.Expressions.ArrayFunctions
{
    public class First : Expression
    {
        public First(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            if (arguments.Length != 1)
            {
                throw new System.ArgumentException("arguments");
            }

            var objArr = ToObjectArray(arguments[0]);
            return objArr.FirstOrDefault();
        }
    }
}
