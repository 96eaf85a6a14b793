/*
 * Keeps a choice field's parallel lists of option labels and values. They are filled once from a
 * static "options" array, or, when that key is absent, refreshed from an "options_data"
 * expression. Each UpdateState evaluates the expression before the base update and rebuilds both
 * lists. It replaces them and raises OptionsChanged only when the set of value-label pairs differs
 * from the one last stored.
 */
namespace CustomForms.Core.Fields
{
	using System;
	using System.Collections.Generic;
using CustomForms.Core.Events;
using CustomForms.Core.Expressions;
using Newtonsoft.Json.Linq;

	public class BaseChoiceField : CustomField
	{
		public List<object> Options { get; private set; }

		public List<object> Values { get; private set; }

		public event EventHandler OptionsChanged;

		private Node OptionsDataExpression { get; set; }

		/// <summary>
		/// Holds the (value, label) pairs last published. SetEquals against it ignores order and
		/// duplicates, so options that only reorder the same pairs raise no OptionsChanged.
		/// </summary>
		private HashSet<Tuple<object, object>> CurrentState { get; set; } = new HashSet<Tuple<object, object>>();

		public BaseChoiceField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
			: base(context, pageName, fieldDefinition, parent, index)
		{
			Options = new List<object>();
			Values = new List<object>();

			JObject property = fieldDefinition as JObject;
			if (property.ContainsKey(@"options"))
			{
				foreach (var entry in fieldDefinition[@"options"])
				{
					object option = entry[@"option"].ToObject<object>();
					object value = entry[@"value"].ToObject<object>();
					Options.Add(option);
					Values.Add(value);
					CurrentState.Add(Tuple.Create(value, option));
				}
			}
			else if (property.ContainsKey(@"options_data"))
			{
				OptionsDataExpression = Factory.CreateNode(Context, property["options_data"]);
			}
		}



		public override void UpdateState(bool isUpdatingValue = false)
		{
			UpdateOptionsData();

			base.UpdateState(isUpdatingValue);
		}

		public void UpdateOptionsData()
		{
			if (OptionsDataExpression != null)
			{
				// A result that is not an object array, such as null, leaves the current options
				// untouched.
				object result = OptionsDataExpression.Evaluate(Path);

				if (result is object[] results)
				{
					UpdateOptionsData(results);
				}

			}
		}

		private void UpdateOptionsData(object[] entries)
		{
			List<object> values = new List<object>();
			List<object> options = new List<object>();
			var newState = new HashSet<Tuple<object, object>>();

			foreach (var entry in entries)
			{
				// An array entry is read as [value, label]. Any other non-null entry serves as
				// both, e.g. 5 gives value 5 and label "5", while null entries are dropped.
				if (entry is object[] pair)
				{
					values.Add(pair[0]);
					options.Add(pair[1]);
					newState.Add(Tuple.Create(pair[0], pair[1]));
				}
				else if (entry != null)
				{
					var entryStr = entry.ToString();
					values.Add(entry);
					options.Add(entryStr);
					newState.Add(Tuple.Create(entry, (object) entryStr));
				}
			}

			// Only update Values & Options if changes are present
			if (!newState.SetEquals(CurrentState))
			{
				Values = values;
				Options = options;
				CurrentState = newState;
				OptionsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
