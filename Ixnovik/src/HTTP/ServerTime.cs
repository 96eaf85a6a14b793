/*
 * Asks the server for its current UTC time using a one-off HttpClient that carries the device-id
 * and API-key headers. The reply's utc_time field is converted to a DateTime, and an empty body
 * gives null.
 */
using System;
using System.Timers;
using System.Net.Http;
using System.Threading.Tasks;
using Sentry;
using Newtonsoft.Json.Linq;

namespace Ixnovik.HTTP
{
    public class ServerTime
    {
        public ServerTime()
        {
        }

        public async Task<DateTime?> RequestTime()
        {
            using (HttpClient request = new HttpClient(new SentryHttpMessageHandler()))
            {
                request.DefaultRequestHeaders.Add("Accept", "application/json");
                request.Timeout = TimeSpan.FromSeconds(10);
                request.DefaultRequestHeaders.Add("ixnovik-auth-device", AppConfig.DeviceId);
                request.DefaultRequestHeaders.Add("ixnovik-auth-key", AppConfig.ApiKey);

                var response = await request.GetAsync("https://portal.worksite.example/mobile/server_time/");
                if (response.Content != null)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    if (!String.IsNullOrEmpty(responseData))
                    {
                        var jsonData = JObject.Parse(responseData);
                        // The explicit JToken cast throws if utc_time is missing or cannot be read
                        // as a date. The resulting DateTimeKind follows how Json.NET parsed the
                        // value.
                        return (DateTime)jsonData["utc_time"];
                    }
                }
                return null;
            }
        }
    }
}
