/*
 * Sends SMS messages and reads the credit balance over a JSON REST API, signing each call afresh.
 * Send and GetBalance both go through Call, which builds the versioned URL and uses GET when there
 * is no body and the given method otherwise. Call turns any WebException into an
 * InvalidPluginExecutionException that keeps only its message.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using GarveNo.Xrm.BrinoZo.Helpers;
using Microsoft.Xrm.Sdk;

/// <summary>
/// SMSGlobal's REST API. Every request carries the MAC authorization that the API asks for: an
/// HMAC-SHA256, keyed with the secret, of the timestamp, nonce, method, path, host and port.
/// </summary>
internal sealed class SmsGlobalClient
{
    private const string Host = "api.smsglobal.com";
    private readonly string version;
    private readonly string key;
    private readonly string secret;

    public SmsGlobalClient(string version, string key, string secret)
    {
        this.version = version;
        this.key = key;
        this.secret = secret;
    }

    public SendResponse Send(string origin, string destination, string message)
    {
        var sms = new Sms { Origin = origin, Destination = destination, Message = message };
        return JsonSerializerHelper.DeserializeFromJson<SendResponse>(Call("POST", "sms/", JsonSerializerHelper.SerializeToJson(sms)));
    }

    public CreditBalance GetBalance()
    {
        return JsonSerializerHelper.DeserializeFromJson<CreditBalance>(Call("GET", "user/credit-balance", null));
    }

    private string Call(string method, string resource, string body)
    {
        // With version v2 and resource sms/, the path is /v2/sms/; the same path is signed, so the
        // URL and the signature always agree.
        var path = "/" + version + "/" + resource;
        var url = "https://" + Host + path;
        using (var webClient = new NoKeepAliveWebClient())
        {
            webClient.Encoding = Encoding.UTF8;
            webClient.Headers[HttpRequestHeader.Accept] = "application/json";
            webClient.Headers[HttpRequestHeader.Authorization] = Authorization(method, path);
            try
            {
                // A null body means a plain GET, and the method argument isn't used.
                if (body == null)
                    return webClient.DownloadString(url);

                webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                return webClient.UploadString(url, method, body);
            }
            catch (WebException ex)
            {
                throw new InvalidPluginExecutionException(ex.Message);
            }
        }
    }

    private string Authorization(string method, string path)
    {
        // Whole seconds since the Unix epoch, truncated; this is the ts value that is both signed
        // and sent.
        var timestamp = ((long)(DateTime.UtcNow - EpochDates.Epoch).TotalSeconds).ToString();
        var nonce = Guid.NewGuid().ToString("N");
        // The signed text is ts, nonce, method, path, host and port, each followed by a newline,
        // plus one empty line at the end; the port is fixed at 443 to match the https URL.
        var request = timestamp + "\n" + nonce + "\n" + method + "\n" + path + "\n" + Host + "\n443\n\n";
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
        {
            var mac = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(request)));
            // Only the key id and the MAC made with the secret go into the header, never the
            // secret itself.
            return string.Format("MAC id=\"{0}\", ts=\"{1}\", nonce=\"{2}\", mac=\"{3}\"", key, timestamp, nonce, mac);
        }
    }
}
