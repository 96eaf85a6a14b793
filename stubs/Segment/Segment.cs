// Stand-in for Segment (Analytics.NET), an analytics service that can't be had here. The client is there from the
// start, keeps nothing and sends nothing; it writes what it was given to the debug output.
using System.Collections.Generic;
using System.Diagnostics;
using Segment.Model;

namespace Segment
{
    public static class Analytics
    {
        public static Client Client { get; } = new Client();
    }

    public class Client
    {
        public void Identify(string userId, Traits traits) => Debug.WriteLine("Segment: identify " + userId);
        public void Group(string userId, string groupId, Traits traits) => Debug.WriteLine($"Segment: group {userId} in {groupId}");
        public void Track(string userId, string eventName, Properties properties) => Debug.WriteLine($"Segment: track {userId} {eventName}");
        public void Screen(string userId, string name, string category, Properties properties) =>
            Debug.WriteLine($"Segment: screen {userId} {category}/{name}");
    }
}

namespace Segment.Model
{
    public class Traits : Dictionary<string, object>
    {
    }

    public class Properties : Dictionary<string, object>
    {
    }
}

namespace Segment.Exception
{
    public class APIException : System.Exception
    {
        public APIException(string code, string message) : base(message) => Code = code;

        public string Code { get; }
    }
}
