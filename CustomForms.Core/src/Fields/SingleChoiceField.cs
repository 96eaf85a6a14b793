/*
 * Single-choice field that keeps SelectedIndex in step with the value's position in Values. The
 * index is recomputed after initialisation and after each state update.
 */
using System;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class SingleChoiceField : BaseChoiceField
    {
        public int SelectedIndex { get; private set; }

        public SingleChoiceField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
        }

        internal override void Initialize()
        {
            base.Initialize();

            UpdateSelectedIndex();
        }

        public override void UpdateState(bool isUpdatingValue = false)
        {
            // A raw JValue is first unwrapped to a string, so Contains and IndexOf compare against
            // a plain value.
            if (Value != null && Value.GetType() == typeof(JValue))
            {
                var view = (JValue) Value;
                Value = view.ToObject<string>();
            }

            base.UpdateState(isUpdatingValue);

            UpdateSelectedIndex();
        }

        private void UpdateSelectedIndex()
        {
            // A value not found in Values leaves the previous index in place rather than resetting
            // it; before any match the index is 0.
            if (Value != null && Values != null && Values.Contains(Value))
            {
                SelectedIndex = Values.IndexOf(Value);
            }
        }
    }
}
