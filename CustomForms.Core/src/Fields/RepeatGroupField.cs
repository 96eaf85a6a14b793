/*
 * Group field whose children repeat. It reads the add and child labels and the optional item
 * limits from the definition, and any missing key leaves its property null.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class RepeatGroupField : GroupField
    {
        public string AddLabel { get; }

        public string ChildLabel { get; }

        public int? MinItems { get; }

        public int? MaxItems { get; }

        /// <summary>
        /// With no maximum, adding is always allowed. With max-items 3, it stops once ChildrenCount
        /// reaches 3.
        /// </summary>
        public bool CanAdd => !MaxItems.HasValue || ChildrenCount < MaxItems.GetValueOrDefault() && MaxItems.HasValue;

        public RepeatGroupField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            AddLabel = fieldDefinition.Value<string>("add-label");
            ChildLabel = fieldDefinition.Value<string>("child-label");
            MinItems = fieldDefinition.Value<int?>("min-items");
            MaxItems = fieldDefinition.Value<int?>("max-items");   
        }
    }
}
