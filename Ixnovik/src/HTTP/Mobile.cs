/*
 * Fetches the sync status as JSON with a short-lived HttpClient. That client authenticates through
 * custom device-id and API-key headers rather than a bearer token. The status code is not
 * consulted: any non-empty body is parsed and returned, and an empty body gives null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO.Compression;
using Ixnovik.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Sentry;

namespace Ixnovik.HTTP
{
    public class Mobile
    {
        public Mobile()
        {
        }

        public async Task<JObject> RequestSyncStatus()
        {
            // Disposed at the end of the call, so each request uses its own client with a
            // 10-second timeout.
            using (HttpClient request = new HttpClient(new SentryHttpMessageHandler()))
            {
                request.DefaultRequestHeaders.Add("Accept", "application/json");
                request.Timeout = TimeSpan.FromSeconds(10);
                request.DefaultRequestHeaders.Add("ixnovik-auth-device", AppConfig.DeviceId);
                request.DefaultRequestHeaders.Add("ixnovik-auth-key", AppConfig.ApiKey);

                var response = await request.GetAsync("https://portal.worksite.example/mobile/sync/status/");
                if (response.Content != null)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    // An empty body gives null. A non-empty body that is not a JSON object makes
                    // JObject.Parse throw to the caller.
                    if (!String.IsNullOrEmpty(responseData))
                    {
                        var jsonData = JObject.Parse(responseData);
                        return jsonData;
                    }
                }
                return null;
            }
        }
    }
}
