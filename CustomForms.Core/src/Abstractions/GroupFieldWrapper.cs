using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using CustomForms.Core.Events;
using CustomForms.Core.Fields;

namespace CustomForms.Core.Abstractions
{
    public partial class GroupFieldWrapper
    {
        // note: we don't want to propagate GroupFieldWrapper.IsEnabled to the fields directly, so we're using the reference and not the property.
        private GroupField GroupField;

        /// <summary>
        /// Raised when any field in this entry changes value, passing the field's ValueChangedArgs
        /// on.
        /// </summary>
        public event ValueChangedHandler GroupChanged;

        public bool IsEnabled => GroupField.IsEnabled;

        public bool IsReadOnly => GroupField.IsReadOnly;

        internal int Index { get; private set; }

        public JObject Data { get; private set; }

        public List<CustomField> Fields { get; private set; }

        /// <summary>
        /// A null data argument becomes an empty JObject, so Data is never null. Handlers are bound
        /// here, so each wrapper must be unbound before it is dropped.
        /// </summary>
        public GroupFieldWrapper(GroupField groupField, int index, List<CustomField> fields, JObject data = null)
        {
            GroupField = groupField;
            Index = index;
            Fields = fields;
            Data = data ?? new JObject();

            BindEvents();
        }

        private void BindEvents()
        {
            foreach (var field in Fields)
            {
                field.ValueChanged += OnValueChanged;
            }
        }

        internal void Initialize()
        {
            foreach (var field in Fields)
            {
                field.Initialize();
            }
        }

        /// <summary>
        /// Must be called when the entry is removed, or the fields keep a reference to this wrapper
        /// and keep raising GroupChanged.
        /// </summary>
        internal void UnbindEvents()
        {
            foreach (var field in Fields)
            {
                field.ValueChanged -= OnValueChanged;
            }
        }

        internal void UpdateState()
        {
            foreach (var field in Fields)
            {
                // Passes false to every field.
                field.UpdateState(false);
            }
        }

        /// <summary>
        /// Lets the position be updated after entries before this one are removed. The fields
        /// follow, so that their paths point at the entry's new place in the data.
        /// </summary>
        internal void SetIndex(int index)
        {
            Index = index;
            foreach (var field in Fields)
            {
                field.Index = index;
                field.GetPath();
            }
        }

        /// <summary>
        /// Stores the field's value in this entry's data, which is the entry's item in the group value.
        /// </summary>
        private void OnValueChanged(object sender, ValueChangedArgs args)
        {
            var field = (CustomField)sender;
            Data[field.Name] = field.Value == null ? null : JToken.FromObject(field.Value);
            GroupChanged?.Invoke(this, args);
        }
    }
}
