/*
 * A concrete dynamic list field with no additions; options and id-based selection come entirely
 * from BaseDynamicListField.
 */
namespace CustomForms.Core.Fields
{
using Newtonsoft.Json.Linq;

    public class InjectedDataListField : BaseDynamicListField
    {
        public InjectedDataListField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {

        }
    }
}
