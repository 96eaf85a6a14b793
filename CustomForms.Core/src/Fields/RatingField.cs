namespace CustomForms.Core.Fields
{
    using System;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Defines the <see cref="RatingField"/> custom field type.
    /// </summary>
    public class RatingField : CustomField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RatingField"/> class.
        /// </summary>
        /// <param name="context">The <see cref="Context"/>.</param>
        /// <param name="pageName">The page <c>name</c> attribute.</param>
        /// <param name="fieldDefinition">The <see cref="JToken"/> for the field definition.</param>
        /// <param name="parent">The parent <see cref="CustomField"/> or <c>null</c>.</param>
        /// <param name="index">The optional collection item index.</param>
        public RatingField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            // A missing or null "number-stars" entry falls back to five stars, so this is never
            // null after construction.
            this.NumberStars = fieldDefinition.Value<int?>("number-stars") ?? 5;
        }

        /// <summary>
        /// Gets the number stars.
        /// </summary>
        public int? NumberStars { get; private set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public new int? Value
        {
            get
            {
                try
                {
                    // Cast first: works when the stored token is already an integer or null, and
                    // throws for other kinds such as strings.
                    return (int?)base.Value;
                }
                catch (Exception)
                {
                    // Fallback parses the text form; null gives 0, not null, and text that isn't
                    // an integer still throws.
                    return Convert.ToInt32(base.Value?.ToString());
                }
            }
            set => base.Value = value;
        }
    }
}
