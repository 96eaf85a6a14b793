/*
 * A dynamic-list field type with no members beyond a constructor that passes every argument
 * unchanged to BaseDynamicListField.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class OpportunityListField : BaseDynamicListField
    {
        public OpportunityListField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null) : base(context, pageName, fieldDefinition, parent, index)
        {
        }
    }
}
