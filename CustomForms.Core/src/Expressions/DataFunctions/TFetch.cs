/*
 * Implements tfetch: like fetch, but for each element of the named embedded-data array it reads
 * two fields and builds a two-element object[] pair, so the result is an object[] of pairs in
 * element order. For example, tfetch(countries, code, name) over [{code: DE, name: Germany}]
 * yields [[DE, Germany]].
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
    public class TFetch : Expression
    {
        private Context Context { get; set; }

        public TFetch(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
            Context = context;
        }

        public override object Apply(string key, params object[] arguments)
        {
            //
            // Validate arguments
            //

            if (arguments.Length != 3)
            {
                throw new ArgumentException("Exactly 3 arguments expected", nameof(arguments));
            }

            var embeddedKey = arguments[0].ToString();
            var innerKey1 = arguments[1].ToString();
            var innerKey2 = arguments[2].ToString();

            // Empty keys throw before the try, so they surface to the caller rather than becoming
            // an empty array.
            if (string.IsNullOrEmpty(embeddedKey) || string.IsNullOrEmpty(innerKey1) || string.IsNullOrEmpty(innerKey2))
            {
                throw new ArgumentException("All arguments are required");
            }

            try
            {
                var elements = (JArray)Context.FormDefinition["embedded_data"][embeddedKey];
                var values = new List<object>();

                foreach (var item in elements)
                {
                    var element = (JObject)item;
                    // Both fields are read before the pair is added; a failure on either one sends
                    // the call to the catch, discarding all pairs built so far.
                    var value1 = element[innerKey1].ToObject();
                    var value2 = element[innerKey2].ToObject();

                    values.Add(new [] { value1, value2 });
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
