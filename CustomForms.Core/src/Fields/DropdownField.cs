/*
 * A single-choice field adding nothing of its own; all option and selection handling comes from
 * SingleChoiceField.
 */
namespace CustomForms.Core.Fields
{
    using Newtonsoft.Json.Linq;

    public class DropdownField : SingleChoiceField
    {
        public DropdownField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {

        }
    }
}
