namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Returns null when the first argument, the hidden flag, is true. Otherwise it returns the
    /// second argument as a string.
    /// </summary>
    public class Val : Expression
    {
        public Val(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var hidden = System.Convert.ToBoolean(arguments[0]);

            if (hidden)
                return null;

            // This returns null when the field is visible but its value is null.
            return arguments[1]?.ToString();
        }
    }
}
