/*
 * Pages through the feed list fifteen items at a time. Each successful Fetch deserializes the
 * response into feed models and moves the offset forward by fifteen, so consecutive calls return
 * consecutive pages. If a request fails, the offset stays where it was, the error is tracked with
 * the URL stripped of its query, and null is returned. Setting QueryFilterParameter to a Company
 * narrows the feed to that company.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Newtonsoft.Json;

namespace Ixnovik.HTTP
{
    public class Feed : Client
    {
        private const int LIMIT = 15;
        /// <summary>
        /// Starting row for the next request. Only a successful Fetch moves it, and nothing here
        /// resets it, so starting over needs a new Feed.
        /// </summary>
        private int offset = 0;
        public BaseModel QueryFilterParameter { get; set; }

        public Feed() { }
        public Feed(string token) : base(token) {}

        public async Task<IEnumerable> Fetch()
        {
            var user = AppConfig.User;
            var url = "https://portal.worksite.example/feed/list/" + GetRequestParameters();
            try 
            {
                var response = await MakeGetRequest(url);
                var json = await response.Content.ReadAsStringAsync();
                var feed = JsonConvert.DeserializeObject<List<Ixnovik.Databases.Models.Feed>>(json);
                // Advances by the page size no matter how many items came back. After three
                // successful calls, the next request asks for offset 45.
                offset += LIMIT;
                return feed;
            }
            catch (Exception e)
            {
                // Only the part before '?' is recorded, so the username and API key in the query
                // are left out of the tracked data.
                Dictionary<string, string> parameters = new Dictionary<string, string>(){ ["FeedUrl"]=url.Split('?')[0]};
                ExceptionTracker.Track(e, parameters);
            }
            return null;
        }

        private string GetRequestParameters()
        {
            List<string> parameters = new List<string>();
            parameters.Add($"username={AppConfig.ApiUsername}");
            parameters.Add($"api_key={AppConfig.ApiKey}");
            parameters.Add($"ratio=96x96");
            parameters.Add($"limit={LIMIT}");
            parameters.Add($"offset={offset}");
            // Any other BaseModel type, or null, adds no filter and the request returns the
            // unfiltered feed.
            if (QueryFilterParameter is Company) {
                parameters.Add($"label=C");
                parameters.Add($"content_id={QueryFilterParameter.GlobalId}");
            }
            // On the first call with no filter, this gives username, api_key, ratio=96x96,
            // limit=15 and offset=0 joined by '&' after a leading '?'.
            return $"?{string.Join("&", parameters)}";
        }
    }
}
