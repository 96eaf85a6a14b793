/*
 * Json date converter fixed to the yyyy-MM-dd format, so only the date part is written.
 */
using Newtonsoft.Json.Converters;

namespace Ixnovik.Serializers.Converters
{
    public class DateConverter : IsoDateTimeConverter
    {
        public DateConverter()
        {
            DateTimeFormat = "yyyy-MM-dd";
        }
    }
}
