/*
 * Carries one parsed server reply: the success flag, the data token, and the message and
 * responseCode strings, which postAsyncData defaults to empty.
 */
using Newtonsoft.Json.Linq;

namespace footprint
{
    public struct Response
    {
        public bool success;
        public JToken data;
        public string message;
        public string responseCode;


        public Response(bool success, JToken data, string message, string responseCode)
        {
            this.data = data;
            this.message = message;
            this.responseCode = responseCode;
            this.success = success;
        }

    }
}
