using System.Net;

internal class NoKeepAliveWebClient : System.Net.WebClient
{
    /// <summary>
    /// Each HTTP request opens its own connection. Requests of other types are returned unchanged.
    /// </summary>
    protected override WebRequest GetWebRequest(System.Uri address)
    {
        var request = base.GetWebRequest(address);
        // Disable keep-alive on HTTP requests
        if (request is HttpWebRequest httpWebRequest)
        {
            httpWebRequest.KeepAlive = false;
        }
        return request;
    }
}
