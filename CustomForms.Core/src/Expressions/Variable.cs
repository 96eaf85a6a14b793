using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// A reference resolved at evaluation time. The first character picks the kind: @ is the token
    /// at the key, $ a form field, &amp; a sibling field, # a page name, % context data.
    /// </summary>
    public class Variable: Node
    {
        internal const string ValuePrefix = "@";
        internal const string FieldPrefix = "$";
        internal const string RelativeFieldPrefix = "&";
        internal const string PagePrefix = "#";
        internal const string ContextPrefix = "%";

        internal const char PathSeparator = '.';

        private string Name { get; set; }
        private VarType Type { get; set; }

        public Variable(Context context, JToken token) : base(context, token)
        {
            var tokenValue = token.ToString();
            if (string.IsNullOrEmpty(tokenValue))
            {
                // An empty string cannot carry a prefix.
                throw new ArgumentNullException(nameof(token));
            }

            var prefix = tokenValue.Substring(0, 1);
            if (prefix.Equals(ValuePrefix))
            {
                Type = VarType.Value;
            }
            else if (prefix.Equals(FieldPrefix))
            {
                Type = VarType.Field;
                // Every path segment named "value" is removed from field paths, for example
                // "$a.value.b" becomes "$a.b"; a segment such as "values" is kept whole.
                tokenValue = string.Join(PathSeparator.ToString(), tokenValue.Split(PathSeparator).Where(part => part != "value"));
            }
            else if (prefix.Equals(RelativeFieldPrefix))
            {
                Type = VarType.RelativeField;
                tokenValue = string.Join(PathSeparator.ToString(), tokenValue.Split(PathSeparator).Where(part => part != "value"));
            }
            else if (prefix.Equals(PagePrefix))
            {
                Type = VarType.Page;
                tokenValue = string.Join(PathSeparator.ToString(), tokenValue.Split(PathSeparator).Where(part => part != "value"));
            }
            else if (prefix.Equals(ContextPrefix))
            {
                Type = VarType.Context;
            }
            else
            {
                throw new ArgumentException("Unknown variable type", nameof(token));
            }

            // The name is the text after the prefix. A lone prefix such as "$" is rejected.
            Name = tokenValue.Substring(1);
            if (string.IsNullOrEmpty(Name))
            {
                throw new ArgumentException("Variable should not be empty", nameof(token));
            }
        }

        /// <summary>
        /// Variable node evaluation generates a value
        /// for the required reference depending on its type.
        /// </summary>
        /// <param name="key">Content needed for reference</param>
        /// <returns>Requested value</returns>
        public override object Evaluate(string key)
        {
            switch (Type)
            {
                case VarType.Value:
                    var val = FormContext.GetData(key);
                    return val?.ToString();

                case VarType.Field:
                    return GetAbsoluteFieldValue();

                case VarType.RelativeField:
                    return GetRelativeFieldValue(key);

                case VarType.Page:
                    // A page reference evaluates to its own name, not to any data.
                    return Name;

                case VarType.Context:
                    return GetContextValue();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Retrieves the value from form data by using absolute key
        /// </summary>
        /// <returns>Value corresponding to the requested key</returns>
        private object GetAbsoluteFieldValue()
        {
            return FormContext.GetData(Name)?.ToObject<object>();
        }

        /// <summary>
        /// Retrieves the value from form data by using relative key
        /// </summary>
        /// <param name="key">Field key</param>
        /// <returns>Value corresponding to the requested key</returns>
        private object GetRelativeFieldValue(string key)
        {
            // The name is looked up next to the current field. For example, key "group[0].a" with
            // "&b" reads "<parent of key>.b".
            var parent = new JsonPath(key).Parent.ToString();
            var relativeKey = parent + "." + Name;

            return FormContext.GetData(relativeKey)?.ToObject<object>();
        }

        private string GetContextValue()
        {
            try
            {
                // Returns null instead of throwing when the context key is missing or the name is
                // null.
                return FormContext.ExtraData[Name];
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        public enum VarType
        {
            Field,
            RelativeField,
            Value,
            Page,
            Context
        }
    }
}
