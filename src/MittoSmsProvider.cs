/*
 * Sends an SMS as a JSON POST and reads the balance with a GET query, each through its own
 * NoKeepAliveWebClient using UTF-8. Send failures, whether a non-"0" reply or an HTTP error body,
 * are mapped by GetErrorDescription into InvalidPluginExecutionException. For the balance, an HTTP
 * error body is returned as the result instead of being thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xrm.Sdk;
using GarveNo.Xrm.BrinoZo.Providers;

/// <summary>
/// A provider that implements using Mitto.
/// </summary>
internal sealed class MittoSmsProvider : ISmsGateway
{
    #region ISmsGateway members

    public void SendSms(string apiId, string apiSecret, string from, string to, string messageBody, string reference = null)
    {
        // apiSecret is not needed for sending; apiId travels inside the JSON body as the key
        // field.
        ParameterValidator.RequireParameters(new[] { apiId, from });

        to = Regex.Replace(to, "\\D", "");

        using (var webClient = new NoKeepAliveWebClient())
        {
            string body;
            webClient.Encoding = Encoding.UTF8;
            webClient.BaseAddress = "https://api.mitto.ch/";
            // The base address ends with a slash so the relative "sms" path below is appended to
            // it.
            webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json;charset=utf-8;");
            var message = new MittoMessage()
            {
                Key = apiId,
                Message = messageBody,
                From = from,
                To = to,
                Type = "Unicode",
            };
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(message.GetType());
                serializer.WriteObject(stream, message);
                // The serializer writes the DataMember names, giving a body with key, message,
                // from, to and type fields.
                body = Encoding.UTF8.GetString(stream.ToArray());
            }

            try
            {
                var responseString = webClient.UploadString("sms", "POST", body);

                // Only a reply of exactly "0" counts as success; any other text is looked up as an
                // error code, e.g. "2" yields "Invalid Sender".
                if (!responseString.Equals("0"))
                    throw new InvalidPluginExecutionException(GetErrorDescription(responseString));
            }
            catch (WebException exp)
            {
                // Failures without an HTTP response, such as DNS or timeout errors, carry only the
                // exception message.
                if (exp.Response == null)
                    throw new InvalidPluginExecutionException(exp.Message);
                // An HTTP error body is treated as an error code too, so an unlisted body becomes
                // "Unknown Error: " followed by it.
                var sr = new StreamReader(exp.Response.GetResponseStream());
                using (sr)
                    throw new InvalidPluginExecutionException(GetErrorDescription(sr.ReadToEnd()));
            }
        }
    }

    public string GetBalance(string apiId, string apiSecret)
    {
        // The balance call authenticates only with apiSecret, sent as the balance password; apiId
        // is unused.
        ParameterValidator.RequireParameters(new[] { apiSecret });

        var result = string.Empty;
        using (var webClient = new NoKeepAliveWebClient())
        {
            webClient.Encoding = Encoding.UTF8;
            webClient.BaseAddress = "https://rosy-api.mitto.ch";
            webClient.Headers.Add(HttpRequestHeader.Accept, "application/json");
            try
            {
                // Escaping keeps characters such as & or + in the password from breaking the query
                // string.
                var bodyResponse = webClient.DownloadString("/customers/checkbalance/?balancepassword=" + Uri.EscapeDataString(apiSecret) + "&format=json");
                var jsonResult = JsonSerializerHelper.DeserializeFromJson<MittoBalanceResult>(bodyResponse);
                // double.ToString uses the current culture, so the decimal separator in the
                // returned text follows the host settings.
                result = jsonResult.RemainingBalance.ToString();
            }
            catch (Exception ex)
            {
                // Only a WebException with an HTTP response is absorbed; anything else, such as a
                // JSON parse error or a timeout, is rethrown with its stack trace intact.
                switch (ex as WebException)
                {
                    // The server's error body is returned in place of a balance, so callers get
                    // that text rather than a number.
                    case WebException webException when webException.Response != null:
                        var sr = new StreamReader(webException.Response.GetResponseStream());
                        using (sr)
                            result = sr.ReadToEnd();
                        break;

                    default:
                        throw;
                }
            }
        }

        return result;
    }

    #endregion ISmsGateway members

    #region Helpers

    /// <summary>
    /// Codes are matched exactly as the strings "1" to "5"; anything else, including an empty
    /// reply, falls through to the unknown-error text.
    /// </summary>
    private static string GetErrorDescription(string errorCode)
    {
        if (errorCode.Equals("1"))
            return "Not Authorized - Invalid API Key";

        if (errorCode.Equals("2"))
            return "Invalid Sender";

        if (errorCode.Equals("3"))
            return "Internal Server Error";

        if (errorCode.Equals("4"))
            return "Invalid Receiver";

        if (errorCode.Equals("5"))
            return "Invalid or empty message";

        return "Unknown Error: " + errorCode;
    }
    #endregion Helpers
}
