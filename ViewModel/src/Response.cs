/*
 * Carries a success flag and a message, read from and written to the JSON keys "result" and
 * "info".
 */
using Newtonsoft.Json;

namespace ViewModel
{
    public class Response
    {
        [JsonProperty("result")]
        public bool Success { get; set; }
        [JsonProperty("info")]
        public string Info { get; set; }

        public Response(bool result, string info)
        {
            Success = result;
            Info = info;
        }
    }
}
