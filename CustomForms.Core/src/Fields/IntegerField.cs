/*
 * Text field for whole numbers. Input is parsed with int.TryParse before it is stored, and a
 * calculated result that arrives as a double is truncated to int.
 */
using CustomForms.Core.Constants;
using CustomForms.Core.Events;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class IntegerField : TextField
    {
        public IntegerField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            InputType = TextInputType.Integer;
        }

        public override void UpdateValue(object value, Actor actor)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                base.UpdateValue(value, actor);
            }
            else
            {
                // Null or empty input clears the value. Text that does not parse, such as "1.5" or
                // "abc", is ignored and the previous value stays.
                if (int.TryParse(value.ToString(), out var valueAsInteger))
                    base.UpdateValue(valueAsInteger, actor);
            }
        }

        protected override object EvaluateCalculatedValue()
        {
            var result = base.EvaluateCalculatedValue();

            // The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2.
            if (result is double doubleResult)
                return (int) doubleResult;

            return result;
        }
    }
}
