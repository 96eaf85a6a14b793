/*
 * Sums one numeric field across a group of entries: the first argument must already be a JArray
 * and the second a non-empty field-name string. Each object entry contributes its field's value as
 * a double; non-object entries are logged and skipped. For example, [{amount: 2.5}, {amount: x},
 * {other: 1}] summed on amount gives 2.5.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions.MathFunctions
{
    public class GroupSum : Expression
    {
        internal GroupSum(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            if (arguments.Length != 2)
            {
                throw new ArgumentException("Exactly 2 arguments expected", nameof(arguments));
            }

            var groupEntries = arguments[0] as JArray;
            var fieldName = arguments[1] as string;

            // Bad input logs and returns the int 0, whereas a normal result is a double.
            if (groupEntries == default)
            {
                Debug.WriteLine($"GroupSum.Apply [ERROR] groupEntries is null or of unexpected type");
                return 0;
            }
            if (string.IsNullOrEmpty(fieldName))
            {
                Debug.WriteLine($"GroupSum.Apply [ERROR] fieldName is null or empty or of unexpected type");
                return 0;
            }

            double sum = 0;

            foreach (JToken groupEntry in groupEntries)
            {
                if (groupEntry is JObject groupEntryObject)
                {
                    sum += GetEntryValue(fieldName, groupEntryObject);
                }
                else
                {
                    Debug.WriteLine($"GroupSum.Apply [ERROR] groupEntry has unexpected type");
                }
            }

            return sum;
        }

        /// <summary>
        /// A missing field, a string that is not a number, or a non-numeric token such as an object
        /// counts as 0 rather than failing the sum.
        /// </summary>
        private static double GetEntryValue(string fieldName, JObject groupEntryObject)
        {
            try
            {
                return groupEntryObject[fieldName].Value<double>();
            }
            catch (FormatException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (InvalidCastException)
            {
            }

            return 0;
        }
    }
}
