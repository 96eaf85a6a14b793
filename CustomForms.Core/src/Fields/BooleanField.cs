/*
 * Base for fields read as bool: Value converts the stored value with Convert.ToBoolean, so a null
 * value reads as false.
 */
namespace CustomForms.Core.Fields
{
    using System;
using Newtonsoft.Json.Linq;

    public abstract class BooleanField : CustomField
    {
        public BooleanField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {

        }

        public new bool Value => Convert.ToBoolean(base.Value);
    }
}
