/*
 * Implements fetch: given an embedded-data key and a field name, it reads the array stored under
 * that key in the form definition's embedded_data and returns the field's value from every
 * element, in element order, as an object[]. For example, with countries = [{code: DE}, {code:
 * FR}], fetch(countries, code) yields [DE, FR].
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CustomForms.Core.Helpers;
using Newtonsoft.Json.Linq;
using CustomForms.Core.Extensions;

namespace CustomForms.Core.Expressions.DataFunctions
{
    public class Fetch : Expression
    {
        /// <summary>
        /// Kept from the constructor so Apply can reach the form definition.
        /// </summary>
        private Context Context { get; set; }

        public Fetch(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
            Context = context;
        }

        public override object Apply(string key, params object[] arguments)
        {
            //
            // Validate arguments
            //

            if (arguments.Length != 2)
            {
                throw new ArgumentException("Exactly 2 arguments expected", nameof(arguments));
            }

            var embeddedKey = arguments[0].ToString();
            var innerKey = arguments[1].ToString();

            // Validation throws before the try, so empty keys reach the caller instead of
            // producing an empty array.
            if (string.IsNullOrEmpty(embeddedKey) || string.IsNullOrEmpty(innerKey))
            {
                throw new ArgumentException("Arr arguments are required");
            }

            try
            {
                var elements = (JArray)Context.FormDefinition["embedded_data"][embeddedKey];
                var values = new List<object>();

                // An element that is not a JSON object fails the cast, and the catch then discards
                // every value gathered so far.
                foreach (var item in elements)
                {
                    var element = (JObject)item;
                    values.Add(element[innerKey].ToObject());
                }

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
