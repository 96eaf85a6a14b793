/*
 * A boolean field with no behavior of its own; its value reads through BooleanField's conversion
 * to bool.
 */
namespace CustomForms.Core.Fields
{
using Newtonsoft.Json.Linq;

    public class CheckboxField : BooleanField
    {
        public CheckboxField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {

        }
    }
}
