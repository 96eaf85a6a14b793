/*
 * Keeps a list field's selection in two linked forms: the stored Value, a list of option ids, and
 * SelectedIndeces, positions within Options. Setting Options while Value is non-null maps the
 * stored ids onto positions in the new options. Setting SelectedIndeces maps positions back to ids
 * and writes them through UpdateValue, so each direction feeds the other. Options are read as
 * dictionaries carrying an int "id" and, for display, a "name".
 */
namespace CustomForms.Core.Fields
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CustomForms.Core.Events;
    using CustomForms.Core.Expressions;
    using Newtonsoft.Json.Linq;

    public abstract class BaseDynamicListField : CustomField
    {
        public BaseDynamicListField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            IsMultipleChoice = fieldDefinition.Value<bool?>(@"is_multiple_choice") ?? false;

            // With Options not yet assigned, this only records an empty index list, and the setter
            // returns before writing any value.
            UpdateSelectedIndeces();
        }

        public bool IsMultipleChoice { get; set; }

        private List<int> selectedIndeces;

        public List<int> SelectedIndeces 
        {
            get => selectedIndeces;
            set
            {
                selectedIndeces = value;
                // Without options no ids can be derived, so the indices are kept but the stored
                // Value is left as it was.
                if (Options == null)
                    return;

                var selectedIds = new List<int>();

                foreach (int index in selectedIndeces)
                {
                    Dictionary<string, object> obj = Options.ElementAtOrDefault(index) as Dictionary<string, object>;

                    // Indices past the end of Options and entries lacking an "id" are skipped, so
                    // the value written holds only ids that resolve.
                    if (obj is Dictionary<string,object> && obj.ContainsKey(@"id"))
                        selectedIds.Add((int)obj[@"id"]);
                }

                UpdateValue(selectedIds, Actor.Element);
            }
        }

        /// <summary>
        /// Indices past the end of Options yield null items rather than throwing.
        /// </summary>
        public List<object> SelectedItems => Options == null ? null : SelectedIndeces.Select(index => Options.ElementAtOrDefault(index)).ToList();


        public string SelectedItemsString
        {
            get
            {
                var itemStrings = new List<string>();
                foreach (int index in SelectedIndeces)
                {
                    var obj = Options.ElementAtOrDefault(index) as Dictionary<string, object>;
                    if (obj != null && obj.ContainsKey(@"name"))
                        itemStrings.Add((string)obj[@"name"]);
                }
                return string.Join(", ", itemStrings);
            }
        }

        private IEnumerable<object> options;

        public IEnumerable<object> Options
        {
            get => options;
            set
            {
                options = value;

                // Re-resolving the stored ids drops any not found in the new options. With Value
                // [3, 7] and options whose ids are 7 and 9, the indices become [0] and UpdateValue
                // receives [7].
                if (Value != null)
                    UpdateSelectedIndeces();

                DataChangedEvent?.Invoke(this, new EventArgs());
            }
        }

        protected event EventHandler DataChangedEvent;

        private void UpdateSelectedIndeces()
		{
            var selectedIds = new List<int>();
            var selectedIndeces = new List<int>();

            if (Value != null)
            {
                JArray array = JArray.FromObject(Value);
                selectedIds = array.ToObject<List<int>>();
            }

            if (Options != null && selectedIds.Count > 0)
            {
                IEnumerable<Tuple<object, int>> optionsWithIndex = Options.Select((object Option, int Index) => new Tuple<object, int>(Option, Index));
                foreach (Tuple<object, int> optionIndexPair in optionsWithIndex)
                {
                    Dictionary<string, object> obj = (Dictionary<string, object>)optionIndexPair.Item1;

                    if (obj == null || !obj.ContainsKey(@"id"))
                        continue;

                    int currentId = (int)obj[@"id"];

                    if (selectedIds.Contains(currentId))
                    {
                        selectedIndeces.Add(optionIndexPair.Item2);
                    }
                }
            }

            SelectedIndeces = selectedIndeces;
		}
	}
}
