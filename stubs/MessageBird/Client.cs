// Stand-in for the MessageBird .NET SDK, which no registry here serves: the members that
// MessageBirdSmsProvider calls, talking to MessageBird's REST API. An error reply is thrown as
// the vendored ErrorException.
using System.IO;
using System.Net;
using System.Text;
using MessageBird.Exceptions;
using MessageBird.Objects;
using Newtonsoft.Json;

namespace MessageBird
{
    internal sealed class Client
    {
        private const string Endpoint = "https://rest.messagebird.com/";
        private readonly string accessKey;

        private Client(string accessKey)
        {
            this.accessKey = accessKey;
        }

        public static Client CreateDefault(string accessKey) => new Client(accessKey);

        /// <summary>
        /// Returns nothing, unlike the SDK's SendMessage, which returns the created Message. Of the
        /// optional arguments only Reference is sent.
        /// </summary>
        public void SendMessage(string originator, string body, long[] msisdns, MessageOptionalArguments optionalArguments = null)
        {
            Request("messages", JsonConvert.SerializeObject(new
            {
                originator,
                body,
                recipients = msisdns,
                reference = optionalArguments?.Reference
            }));
        }

        public Balance Balance() => JsonConvert.DeserializeObject<Balance>(Request("balance", null));

        private string Request(string resource, string json)
        {
            using (var webClient = new NoKeepAliveWebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers[HttpRequestHeader.Authorization] = "AccessKey " + accessKey;
                webClient.Headers[HttpRequestHeader.Accept] = "application/json";
                try
                {
                    if (json == null)
                        return webClient.DownloadString(Endpoint + resource);
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return webClient.UploadString(Endpoint + resource, json);
                }
                catch (WebException e) when (e.Response != null)
                {
                    using (var reader = new StreamReader(e.Response.GetResponseStream()))
                        throw ErrorException.FromResponse(reader.ReadToEnd(), e) ?? new ErrorException(e.Message, e);
                }
            }
        }
    }
}
