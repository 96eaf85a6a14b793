/*
 * Text field whose input kind comes from the definition's "input-type". "numeric" and "integer"
 * map to Numeric, "multiline" to Multiline, and anything else, including a missing key, to Text.
 * Value reads as a string, empty when null.
 */
using System;
using CustomForms.Core.Constants;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class TextField : CustomField
    {
        public TextInputType InputType { get; protected set; }

        public TextField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null) 
            : base(context, pageName, fieldDefinition, parent, index)
        {
            var inputType = fieldDefinition.Value<string>("input-type") ?? string.Empty;
            // The comparison is case-sensitive, so "Numeric" gives Text.
            if (inputType == "numeric" || inputType == "integer")
            {
                InputType = TextInputType.Numeric;
            }
            else if (inputType == "multiline")
            {
                InputType = TextInputType.Multiline;
            }
            else
            {
                InputType = TextInputType.Text;
            }
        }

        public new string Value => Convert.ToString(base.Value);
    }
}
