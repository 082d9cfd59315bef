/*
 * Sends SMS and reads the account balance through two form-POST endpoints, using a web client that
 * does not keep connections alive. Each call first checks that the credentials are present, then
 * posts form fields and reads the UTF-8 body as text. Success for a send is decided from the
 * response text alone, and any other reply becomes an InvalidPluginExecutionException carrying
 * that text.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

internal sealed class MobiShastraGateway : ISmsGateway
{
    /// <summary>
    /// The scheduled parameter is accepted for the interface but not sent.
    /// </summary>
    public void SendSms(string username, string password, string senderId, string destination, string messageBody, string scheduled = null)
    {
        ParameterValidator.RequireParameters(new string[] { username, password, senderId });

        // Keeps digits only, e.g. "+00 971-50 123" becomes "0097150123".
        destination = Regex.Replace(destination, @"\D", "");

        // A leading international "00" prefix is dropped, so "0097150123" becomes "97150123".
        if (destination.StartsWith("00"))
            destination = destination.Substring(2);

        using (var webClient = new NoKeepAliveWebClient())
        {
            var values = new NameValueCollection();
            values["user"] = username;
            values["pwd"] = password;
            values["senderid"] = senderId;
            values["mobileno"] = destination;
            values["msgtext"] = messageBody;
            values["countrycode"] = "ALL";

            var response = webClient.UploadValues("https://mshastra.com/sendurl.aspx", "POST", values);
            var responseString = Encoding.UTF8.GetString(response);

            // The reply is split on commas and only its last field decides the outcome.
            string[] responseData = responseString?.Trim().Split(',');

            // That field must equal "Send Successful" ignoring case; otherwise it becomes the
            // exception message.
            if (!string.Equals(responseData.Last(), "Send Successful", StringComparison.OrdinalIgnoreCase))
                throw new Microsoft.Xrm.Sdk.InvalidPluginExecutionException(responseData.Last());
        }
    }

    public string GetBalance(string username, string password)
    {
        ParameterValidator.RequireParameters(new string[] { username, password });

        string response;

        using (var webClient = new NoKeepAliveWebClient())
        {
            var values = new NameValueCollection();
            values["user"] = username;
            values["pwd"] = password;

            var result = webClient.UploadValues("https://mshastra.com/balance.asp", "POST", values);
            response = Encoding.UTF8.GetString(result);

            // Check if the response contains any number
            var matches = Regex.Matches(response, @"\d+(?:\.\d+)?");

            // A reply with no number at all is treated as an error and its text is thrown.
            if (matches.Count < 1)
                throw new Microsoft.Xrm.Sdk.InvalidPluginExecutionException(response);
        }

        // Extract the number(s) from the strings and join with a forward-slash
        return string.Join(" / ", Regex.Matches(response, @"\d+(?:\.\d+)?").OfType<Match>().Select(a => a.Value).ToList());
    }
}
