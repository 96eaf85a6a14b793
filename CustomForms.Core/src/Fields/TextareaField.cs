/*
 * Free-text field with no setup of its own. Value reads the base value through Convert.ToString,
 * so null reads as an empty string.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CustomForms.Core.Fields
{
    public class TextareaField : CustomField
    {
        public TextareaField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null) 
            : base(context, pageName, fieldDefinition, parent, index)
        {
        }

        public new string Value => Convert.ToString(base.Value);
    }
}
