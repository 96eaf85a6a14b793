/*
 * Stores a topic and a message string under an auto-increment key, built either from a JSON object
 * or from raw text. Static helpers read the "topic" and "message" fields of an incoming JSON
 * object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Ixnovik.Databases.Models
{
    public class ArbitraryMessage : IDbModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string Topic { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Serializes the object without indentation, so the stored message is a single line.
        /// </summary>
        public static ArbitraryMessage FromJson(JObject obj, string topic)
        {
            return new ArbitraryMessage
            {
                Message = obj.ToString(Formatting.None),
                Topic = topic
            };
        }

        public static ArbitraryMessage FromString(string message, string topic)
        {
            return new ArbitraryMessage
            {
                Message = message,
                Topic = topic
            };
        }

        /// <summary>
        /// Returns null when the object has no "topic" key.
        /// </summary>
        internal static string GetTopic(JObject message)
        {
            if (message.ContainsKey("topic"))
            {
                return (string)message["topic"];
            }
            return null;
        }

        /// <summary>
        /// Reads "message" with a string cast, which yields null when the key is missing.
        /// </summary>
        internal static string GetPayload(JObject message)
        {
            return (string)message["message"];
        }
    }
}
