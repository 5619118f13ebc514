/*
 * Extends Response with a user id and database connection settings, each tied to a snake_case JSON
 * key. Only the flag and the message go through the constructor; the rest are set through setters.
 */
using Newtonsoft.Json;

namespace ViewModel
{
    public class ResponseWithUserId : Response
    {
        public ResponseWithUserId(bool result, string info) : base(result, info) { }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("database")]
        public string DatabaseName { get; set; }

        [JsonProperty("database_port")]
        public uint DatabasePort { get; set; }

        [JsonProperty("database_user_id")]
        public string DatabaseUserId { get; set; }

        [JsonProperty("database_password")]
        public string DatabasePassword { get; set; }
    }
}
