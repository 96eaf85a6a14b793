/*
 * Loads the country list for a locale from a JSON file embedded in the assembly and keeps it in
 * static fields, so later calls for the same locale reuse it. Each Country holds its States, and
 * the states are sorted by name as soon as Newtonsoft finishes filling each country. Both the
 * countries and their states are ordered by their name with accents stripped and lowercased, so
 * accented names sort next to plain ones. GetCountry looks up one country by code in the same
 * shared cache.
 */
using System;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Ixnovik.Extensions;
using System.Threading.Tasks;
using System.Runtime.Serialization;

namespace Ixnovik.Abstractions
{
    public class Country
    {
        /// <summary>
        /// Holds the list for the locale in the field below only: asking for another locale
        /// replaces it, and asking for the first one again reloads it.
        /// </summary>
        private static IEnumerable cachedCountries;
        private static string locale;
        public string Name { get; set; }
        public string Code { get; set; }
        public List<State> States { get; set; }

        public Country()
        {
        }

        public override string ToString()
        {
            return Code + " - " + Name;
        }

        public static async Task<IEnumerable> GetCountries(string currentLocale = null)
        {
            // A cached list is reused only when the requested locale matches the last one loaded.
            if (locale == currentLocale && cachedCountries != null)
            {
                return cachedCountries;
            }

            locale = currentLocale;
            var assembly = typeof(Country).GetTypeInfo().Assembly;

            // The resource name is built from the locale, so "fr" reads
            // "Ixnovik.Resources.json.countries-fr.json".
            using (var stream = new StreamReader(assembly.GetManifestResourceStream("Ixnovik.Resources.json.countries-" + currentLocale + ".json")))
            {
                using (var reader = new JsonTextReader(stream))
                {
                    // The stored value is the ordered query over the list read from the file, so
                    // each enumeration applies the sort again.
                    return cachedCountries = new JsonSerializer().
                         Deserialize<List<Country>>(reader).OrderBy(c => c.Name.RemoveAccents().ToLower());
                }
            }
        }

        public static async Task<Country> GetCountry(string currentLocale, string code)
        {
            await GetCountries(currentLocale);

            // Goes through the cache that GetCountries just filled and returns the first country
            // whose Code matches exactly, or null if none does.
            return cachedCountries.Cast<Country>().FirstOrDefault(c => c.Code == code);
        }

        /// <summary>
        /// Newtonsoft calls this after it has filled each Country, so States is already read from
        /// the JSON when the sort runs.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.States = States.OrderBy(item => item.Name.RemoveAccents().ToLower()).ToList();
        }
    }
}
