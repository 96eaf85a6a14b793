/*
 * Text field for decimal numbers. Typed input is parsed to double before storage, the optional
 * "decimal-places" setting is read as an integer, and calculated results are passed through.
 */
using CustomForms.Core.Constants;
using CustomForms.Core.Events;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;

namespace CustomForms.Core.Fields
{
    public class NumericField : TextField
    {
        public int? DecimalPlaces { get; private set; }

        public NumericField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            InputType = TextInputType.Numeric;

            // A setting that is not a JSON integer, such as "2" or 2.5, is only logged, and
            // DecimalPlaces stays null.
            var decimalPlaceSetting = fieldDefinition["decimal-places"];
            if (decimalPlaceSetting != null)
            {
                if (decimalPlaceSetting.Type == JTokenType.Integer)
                {
                    DecimalPlaces = (int)decimalPlaceSetting;
                }
                else
                {
                    Debug.WriteLine("Customforms - NumericField - invalid decimal places setting");
                }
            }
        }

        public override void UpdateValue(object value, Actor actor)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                base.UpdateValue(value, actor);
            }
            else
            {
                // Parsing follows the current culture's number format. Text that does not parse is
                // dropped and the previous value stays.
                if (double.TryParse(value?.ToString(), out var valueAsDouble))
                    base.UpdateValue(valueAsDouble, actor);
            }
        }

        protected override object EvaluateCalculatedValue()
        {
            var result = base.EvaluateCalculatedValue();

            // A double is kept as a double: narrowing it to float would keep only about 7
            // significant digits, so 123456789.0 would become 123456792.
            if (result is double doubleResult)
                return doubleResult;

            return result;
        }
    }
}
