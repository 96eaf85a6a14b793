using CustomForms.Core.Abstractions;
using CustomForms.Core.Events;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// Custom Field subclass that represents a group.
    /// </summary>
    public abstract class GroupField : CustomField
    {
        #region Properties

        /// <summary>
        /// Hides the base property. Any stored value that is not a JArray reads as null through
        /// this property.
        /// </summary>
        public new JArray Value
        {
            get
            {
                return base.Value as JArray;
            }
            set
            {
                base.Value = value;
            }
        }

        /// <summary>
        /// The group definition from the form definition, cached for performance.
        /// </summary>
        public JToken GroupDefinition { get; protected set; }

        /// <summary>
        /// The fields definition containing actual children dsfinition (subfields).
        /// </summary>
        public JToken ChildrenDefinition { get; private set; }

        /// <summary>
        /// The number of children in this group.
        /// </summary>
        protected int ChildrenCount => Children.Count;

        /// <summary>
        /// A list of child fields.
        /// </summary>
        private List<GroupFieldWrapper> Children { get; set; } = new List<GroupFieldWrapper>();

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Construct this from the field definition.
        /// </summary>
        /// <param name="context">The context of the entire form.</param>
        /// <param name="pageName">The page name this field is a part of.</param>
        /// <param name="fieldDefinition">The definition of the field within the form definition.</param>
        /// <param name="parent">Optional parent if this field is part of a repeat group.</param>
        /// <param name="index">Optional index position if this field is part of a repeat group.</param>
        public GroupField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            var content = fieldDefinition.Value<string>("content");
            // Children come from the shared group definition named by "content", not from the
            // field definition itself.
            GroupDefinition = Context.Groups[content];
            ChildrenDefinition = GroupDefinition["fields"];
        }

        #endregion Constructors

        #region CustomField methods

        /// <summary>
        /// Perform initialization operations.
        /// </summary>
        internal override void Initialize()
        {
            // Runs first so LoadData fills Value from stored data before the children are built
            // from it.
            base.Initialize();

            // A missing or non-array value is replaced with an empty JArray.
            if (Value == null)
            {
                // Ensure that the GroupField has a JArray value to iterate over.
                Value = new JArray();
            }

            LoadChildren();
        }

        /// <summary>
        /// Updates this field and any children.
        /// </summary>
        /// <param name="isUpdatingValue">Indicates that the value is being updated. This prevents recalculating the value. </param>
        public override void UpdateState(bool isUpdatingValue = false)
        {
            // The group's own rules are evaluated before its items. Children always re-evaluate
            // their calculated values, even when the group itself is only taking a new value.
            base.UpdateState(isUpdatingValue);

            foreach (var child in Children)
            {
                child.UpdateState();
            }
        }

        #endregion CustomField methods

        /// <summary>
        /// Creates group field instances out of the raw data loaded into the Value property.
        /// </summary>
        private void LoadChildren()
        {
            // Add(newItem: false) does not append to Value, so Count stays fixed and item i is
            // loaded at index i.
            for (var i = 0; i < Value.Count; i++)
            {
                Add(newItem: false);
            }
        }

        /// <summary>
        /// Returns the child items of this group.
        /// </summary>
        public IEnumerable<GroupFieldWrapper> GetChildren()
        {
            return Children.AsEnumerable();
        }

        /// <summary>
        /// Adds a child item to the group.
        /// </summary>
        /// <param name="newItem">True to add an empty item; false to load the existing data at the next index.</param>
        /// <returns>The created item, or null when the group has no children definition.</returns>
        public GroupFieldWrapper Add(bool newItem = true)
        {
            // Without a children definition nothing is created, and LoadChildren ignores the null.
            if (ChildrenDefinition == null)
            {
                return null;
            }

            // The next free position. For new items it is also where the data is appended to
            // Value, which keeps Value and Children aligned.
            var index = Children.Count;
            var data = newItem ? new JObject() : GetChildData(index);
            // Each item gets its own child field instances. Unknown child types become null
            // entries.
            var fields = ChildrenDefinition.Select(CreateChild).ToList();

            var wrapper = new GroupFieldWrapper(this, index, fields, data);
            // Subscribed before Initialize so values loaded by the children are written back into
            // Value.
            wrapper.GroupChanged += OnGroupChanged;

            // Existing items are already in Value; only new ones are appended.
            if (newItem)
            {
                Value.Add(data);
            }

            wrapper.Initialize();
            Children.Add(wrapper);
            return wrapper;
        }

        /// <summary>
        /// Gets the stored data of the child at the given index.
        /// </summary>
        /// <param name="index">The index of the child.</param>
        private JObject GetChildData(int index)
        {
            try
            {
                return (JObject)Value[index];
            }
            catch (InvalidCastException)
            {
                // A non-object item is read as an empty object, and Value is left unchanged.
                return new JObject();
            }
        }

        /// <summary>
        /// Creates a child field from its definition.
        /// </summary>
        /// <param name="fieldDefinition">The definition of the child field.</param>
        private CustomField CreateChild(JToken fieldDefinition)
        {
            // Children.Count equals the index the new wrapper will get, because the wrapper is
            // added only after its children are created.
            var child = CreateField(Context, PageName, fieldDefinition, this, Children.Count);
            return child;
        }

        /// <summary>
        /// Removes the child at the given index.
        /// </summary>
        /// <param name="index">The index of the child to remove.</param>
        public void Remove(int index)
        {
            // Only negative indexes are ignored. An index at or past the count throws from
            // RemoveAt.
            if (index < 0)
            {
                return;
            }

            Value.RemoveAt(index);
            // Unsubscribed so the removed item can no longer write into Value.
            Children[index].GroupChanged -= OnGroupChanged;
            Children[index].UnbindEvents();
            Children.RemoveAt(index);
            // Renumbering keeps each wrapper's Index equal to its slot in Value. For example,
            // removing item 1 of three moves the old item 2 to index 1.
            RecountChildrenIndexes();
            UpdateValue(Value, Actor.Element);
        }

        /// <summary>
        /// Renumbers the children after a removal.
        /// </summary>
        private void RecountChildrenIndexes()
        {
            var index = 0;
            foreach (var child in Children)
            {
                child.SetIndex(index);
                index++;
            }
        }

        /// <summary>
        /// Removes the given child.
        /// </summary>
        /// <param name="item">The child to remove.</param>
        public void Remove(GroupFieldWrapper item)
        {
            // Relies on the Index that RecountChildrenIndexes keeps current.
            Remove(item.Index);
        }

        /// <summary>
        /// Stores a changed child's data in the group value.
        /// </summary>
        private void OnGroupChanged(object sender, ValueChangedArgs args)
        {
            var wrapper = sender as GroupFieldWrapper;
            if (wrapper == null)
            {
                return;
            }

            var index = wrapper.Index;
            // Replaces the item's slot; this is correct only while indexes match positions.
            Value[index] = wrapper.Data;
            // Passes the child's actor upward. Because of the UpdateState override, every item
            // re-evaluates its rules and calculated values after any single child change.
            UpdateValue(Value, args.Actor);
        }
    }
}
