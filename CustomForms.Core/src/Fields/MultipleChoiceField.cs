/*
 * Choice field whose value is a list of selections. SelectedValues normalises the stored value, a
 * JSON array or any object sequence, into a list. SelectedOptions maps each selected value to the
 * option text at the same position in Values. SelectedOptionsString joins those texts with ", ".
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CustomForms.Core.Helpers;

namespace CustomForms.Core.Fields
{
    public class MultipleChoiceField : BaseChoiceField
    {
        public List<object> SelectedOptions
        {
            get
            {
                var result = new List<object>();
                foreach (var value in SelectedValues)
                {
                    try
                    {
                        // A value missing from Values gives index -1, and indexing Options with it
                        // throws. The exception is tracked and the entry skipped, so the result
                        // can be shorter than SelectedValues.
                        var valuePos = Values.IndexOf(value);
                        result.Add(Options[valuePos].ToString());
                    }
                    catch (ArgumentOutOfRangeException exception)
                    {
                        ExceptionTracker.Track(exception);
                    }
                    catch (IndexOutOfRangeException exception)
                    {
                        ExceptionTracker.Track(exception);
                    }
                    catch (NullReferenceException exception)
                    {
                        ExceptionTracker.Track(exception);
                    }
                }
                return result;
            }
        }

        public string SelectedOptionsString => string.Join(", ", SelectedOptions);

        public List<object> SelectedValues
        {
            get
            {
                // JArray is tested first because it is itself an IEnumerable<object> of tokens.
                // The branch below would otherwise return JToken items instead of plain values.
                if (Value is JArray jArray)
                {
                    return ((JToken) jArray).ToObject<object[]>().ToList();
                }

                if (Value is IEnumerable<object> list)
                {
                    return list.ToList();
                }

                // Any other value, including null or a single string, reads as nothing selected.
                return new List<object>();
            }
        }

        public MultipleChoiceField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
        }

        internal override bool IsValueSet()
        {
            if (Value == null)
            {
                return false;
            }

            // Only a string[] is judged directly, and an empty one is unset. Other shapes, such as
            // JArray or List<object>, fall back to the base check.
            if (Value is string[] arrayValue)
            {
                return arrayValue.Length > 0;
            }

            Debug.WriteLine("MultipleChoiceField.IsValueSet [WARNING] unexpected value type");
            return base.IsValueSet();
        }
    }
}
