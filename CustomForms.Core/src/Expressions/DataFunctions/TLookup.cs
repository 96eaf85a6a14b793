/*
 * Implements tlookup, combining lookup's filtering with tfetch's pairs: it scans the embedded-data
 * array named by the third argument and, for each element whose elementKey field matches the first
 * argument, returns a pair of its innerKey1 and innerKey2 values. For example, tlookup(DE, code,
 * countries, code, name) over [{code: DE, name: Germany}, {code: FR, name: France}] yields [[DE,
 * Germany]].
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
    public class TLookup : Expression
    {
        private Context Context { get; set; }
        
        public TLookup(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
            Context = context;
        }

        public override object Apply(string key, params object[] arguments)
        {
            //
            // Validate arguments
            //

            if (arguments.Length != 5)
            {
                throw new ArgumentException("Exactly 5 arguments expected", nameof(arguments));
            }

            var element = arguments[0];
            var elementKey = arguments[1].ToString();

            var embeddedKey = arguments[2].ToString();
            var innerKey1 = arguments[3].ToString();
            var innerKey2 = arguments[4].ToString();

            // Unlike the other data functions, empty keys are only logged here and do not throw,
            // so the call carries on into the lookup with the keys it has.
            if (string.IsNullOrEmpty(embeddedKey) || string.IsNullOrEmpty(elementKey) || string.IsNullOrEmpty(innerKey1) || string.IsNullOrEmpty(innerKey2))
            {
                Debug.WriteLine("All arguments should be provided");
            }

            try
            {
                var elements = (JArray)Context.FormDefinition["embedded_data"][embeddedKey];
                var values = new List<object>();

                foreach (var item in elements)
                {
                    var embeddedElement = (JObject)item;
                    var elementValue = embeddedElement[elementKey].ToObject();

                    // Types must agree, integer sizes aside. A null element matches only values
                    // that convert to null.
                    if (element != null && AreEqual(element, elementValue))
                    {
                        // The two fields are read only for matching elements; non-matching
                        // elements are converted no further than their key field.
                        var value1 = embeddedElement[innerKey1].ToObject();
                        var value2 = embeddedElement[innerKey2].ToObject();

                        values.Add(new[] { value1, value2 });
                    }
                    else if (element == null && elementValue == null)
                    {
                        var value1 = embeddedElement[innerKey1].ToObject();
                        var value2 = embeddedElement[innerKey2].ToObject();

                        values.Add(new[] { value1, value2 });
                    }
                }

                // Each entry is a two-element object[]; the outer result is empty when no element
                // matches.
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
