/*
 * Carries one received command: its parsed JSON, topic, raw text and duplicate flag.
 */
using Newtonsoft.Json.Linq;

namespace Ixnovik
{
    public class CommandReceivedMessage
    {
        public JObject Data { get; set; }
        public bool IsDuplicate { get; set; }
        public string Topic { get; set; }
        public string RawMessage { get; set; }
    }
}
