using Newtonsoft.Json.Linq;
using System;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// CustomField subclass for "date" fields.
    /// </summary>
    public class DateField : CustomField
    {
        /// <summary>
        /// Construct this from the field definition.
        /// </summary>
        /// <param name="context">The context of the entire form.</param>
        /// <param name="pageName">The page name this field is a part of.</param>
        /// <param name="fieldDefinition">The definition of the field within the form definition.</param>
        /// <param name="parent">Optional parent if this field is part of a repeat group.</param>
        /// <param name="index">Optional index position if this field is part of a repeat group.</param>
        public DateField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index) { }

        #region CustomField methods

        /// <inheritdoc/>
        public override void UpdateState(bool isUpdatingValue = false)
        {
            // Only values whose exact type is JValue are normalized. Values that are already
            // DateTime, and other types, pass through unchanged.
            if (Value != null && Value.GetType() == typeof(JValue))
            {
                var jValue = Value as JValue;
                // A JValue whose token type is not Date, such as a plain string or number, is
                // discarded as invalid.
                if (jValue.Type == JTokenType.Date)
                {
                    // Since we know the value is a date, we can just convert it.
                    Value = jValue.ToObject<DateTime?>();
                }
                else
                {
                    // The value is not quite a date so it's invalid.
                    Value = null;
                }
            }

            // Normalization happens first, so rule evaluation and the later ValueChanged see the
            // converted value.
            base.UpdateState(isUpdatingValue);
        }

        #endregion CustomField methods
    }
}
