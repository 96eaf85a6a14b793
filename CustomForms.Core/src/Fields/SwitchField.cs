namespace CustomForms.Core.Fields
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Defines the <see cref="SwitchField"/> custom field type.
    /// </summary>
    public class SwitchField : BooleanField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SwitchField"/> class.
        /// </summary>
        /// <param name="context">The <see cref="Context"/>.</param>
        /// <param name="pageName">The page <c>name</c> attribute.</param>
        /// <param name="fieldDefinition">The <see cref="JToken"/> for the field definition.</param>
        /// <param name="parent">The parent <see cref="CustomField"/> or <c>null</c>.</param>
        /// <param name="index">The optional collection item index.</param>
        public SwitchField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
        }
    }
}
