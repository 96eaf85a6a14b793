/*
 * Implements lookup: scans the embedded-data array named by the third argument and, for each
 * element whose elementKey field equals the first argument under AreEqual, collects that element's
 * innerKey field, in element order. For example, lookup(DE, code, countries, name) over [{code:
 * DE, name: Germany}, {code: FR, name: France}] returns [Germany].
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CustomForms.Core.Extensions;
using CustomForms.Core.Helpers;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions.DataFunctions
{
    public class Lookup : Expression
    {
        private Context Context { get; set; }

        public Lookup(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
            Context = context;
        }

        public override object Apply(string key, params object[] arguments)
        {
            //
            // Validate arguments
            //

            if (arguments.Length != 4)
            {
                throw new ArgumentException("Exactly 4 arguments expected", nameof(arguments));
            }

            var element = arguments[0];
            var elementKey = arguments[1].ToString();

            var embeddedKey = arguments[2].ToString();
            var innerKey = arguments[3].ToString();

            // Empty keys throw here, before the try, rather than yielding an empty array.
            if (string.IsNullOrEmpty(embeddedKey) || string.IsNullOrEmpty(elementKey) || string.IsNullOrEmpty(innerKey))
            {
                throw new ArgumentException("All arguments are required");
            }

            try
            {
                var elements = (JArray)Context.FormDefinition["embedded_data"][embeddedKey];
                var values = new List<object>();

                foreach (var item in elements)
                {
                    var embeddedElement = (JObject)item;
                    var elementValue = embeddedElement[elementKey].ToObject();

                    // A non-null search value is compared with AreEqual; a null search value
                    // matches only elements whose key field converts to null, so null never
                    // reaches AreEqual.
                    if (element != null && AreEqual(element, elementValue))
                    {
                        values.Add(embeddedElement[innerKey].ToObject());
                    }
                    else if (element == null && elementValue == null)
                    {
                        values.Add(embeddedElement[innerKey].ToObject());
                    }
                }

                // Returns an empty array, not null, when nothing matches.
                return values.ToArray();
            }
            //
            // If the field does not exist return the empty array
            //
            catch (Exception exc)
            {
                Debug.WriteLine(exc);
                ExceptionTracker.Track(exc);
            }

            return Array.Empty<object>();
        }
    }
}
