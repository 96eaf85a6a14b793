using Newtonsoft.Json.Linq;
using System;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// CustomField subclass for "datetime" fields.
    /// </summary>
    public class DateTimeField : CustomField
    {
        #region Properties

        /// <summary>
        /// When true, restricts the selector to future datetimes.
        /// </summary>
        public bool FutureDateTimesOnly { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Construct this from the field definition.
        /// </summary>
        /// <param name="context">The context of the entire form.</param>
        /// <param name="pageName">The page name this field is a part of.</param>
        /// <param name="fieldDefinition">The definition of the field within the form definition.</param>
        /// <param name="parent">Optional parent if this field is part of a repeat group.</param>
        /// <param name="index">Optional index position if this field is part of a repeat group.</param>
        public DateTimeField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            // A missing key reads as false.
            FutureDateTimesOnly = fieldDefinition.Value<bool>("future_datetimes_only");
            // A DateTime in the past is moved to the current local time. Other values are left as
            // they are.
            if (FutureDateTimesOnly && Value is DateTime && (DateTime)Value < DateTime.Now)
            {
                Value = DateTime.Now;
            }
        }

        #endregion Constructors
    }
}
