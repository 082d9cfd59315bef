/*
 * Sends an SMS by posting an XML document over HTTP and checks the XML reply; a balance request
 * always throws NotSupportedException. The request carries the credentials, the message text and a
 * single recipient. It is saved as UTF-8 into a memory stream and decoded back to a string with
 * the byte order mark removed. The reply is stripped and trimmed the same way before parsing, and
 * any resultCode other than "0" becomes an InvalidPluginExecutionException.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Xrm.Sdk;

/// <summary>
/// A provider implementation that uses Global Vine.
/// </summary>
internal sealed class GviSmsProvider : ISmsGateway
{
    #region ISmsGateway members

    /// <summary>
    /// Implementation of the <see cref="ISmsGateway.GetBalance"/> method.
    /// </summary>
    public string GetBalance(string apiId, string apiSecret)
    {
        throw new NotSupportedException("Balance check is not supported by this provider.");
    }

    /// <summary>
    /// Implementation of the <see cref="ISmsGateway.SendSms"/> method.
    /// </summary>
    public void SendSms(string apiId, string apiSecret, string from, string to, string messageBody, string reference = null)
    {
        // from is not checked and is not placed in the request; reference is also unused.
        ParameterValidator.RequireParameters(new[] { apiId, apiSecret });

        string data;
        using (var memoryStream = new MemoryStream())
        {
            var document = new XDocument(
                new XDeclaration("1.0", "utf-8", ""),
                new XElement("gviSmsMessage",
                    new XElement("affiliateCode", apiId),
                    new XElement("authenticationCode", apiSecret),
                    new XElement("messageType", "text"),
                    new XElement("recipientList",
                        new XElement("message", messageBody),
                        new XElement("recipient", new XElement("msisdn", to))))
            );
            document.Save(memoryStream);

            // Saving to a stream with UTF-8 can write a byte order mark, which decodes to a
            // leading U+FEFF character that StripBom removes before upload.
            data = StripBom(Encoding.UTF8.GetString(memoryStream.ToArray()));
        }

        string xResult, resultText, resultCode;
        try
        {
            using (var webClient = new NoKeepAliveWebClient())
            {
                webClient.BaseAddress = "https://bms27.vine.co.za";
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers.Add("Accept", "application/xml");
                webClient.Headers.Add("Content-Type", "application/xml");
                xResult = webClient.UploadString("/httpInputhandler/ApplinkUpload", data);
                var valueDoc = XDocument.Parse(StripBom(xResult).Trim());
                resultCode = valueDoc.XPathSelectElement("/gviRequestResult/resultCode").Value;
                resultText = valueDoc.XPathSelectElement("/gviRequestResult/resultText").Value;

                if (resultCode != "0")
                    throw new InvalidPluginExecutionException(resultText ?? $"Unexpected result code: {resultCode}");
            }
        }
        catch (WebException wex)
        {
            // Only transport failures are caught here; XML parse errors and the result-code
            // exception above pass through unchanged.
            throw new InvalidPluginExecutionException(wex.Message);
        }
    }
    #endregion ISmsGateway members

    #region Helpers

    private string StripBom(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            // Decoding the UTF-8 preamble yields the single character U+FEFF; null or empty input
            // is returned untouched.
            var textString = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

            if (value.StartsWith(textString, System.StringComparison.Ordinal))
                return value.Remove(0, textString.Length);
        }

        return value;
    }
    #endregion
}
