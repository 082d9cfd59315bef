/*
 * Sends text messages and reads the remaining credit through an HTTP form-post API, implementing
 * ISmsGateway. Both methods check their credentials with ParameterValidator, post form fields
 * through a NoKeepAliveWebClient that is disposed after each call, and decode the reply as UTF-8.
 * Any reply not starting with "OK:" counts as a failure, and its raw text becomes the
 * InvalidPluginExecutionException message.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xrm.Sdk;

internal sealed class GlobeSmsSender : ISmsGateway
{
    public void SendSms(string username, string password, string senderName, string mobiles, string message, string language = null)
    {
        ParameterValidator.RequireParameters(new[] { username, password, senderName });

        // Keeps digits only, so "+44 20-123" becomes "4420123"; a leading international "00" is
        // then dropped, turning "004420..." into "4420...".
        mobiles = Regex.Replace(mobiles, @"\D", "");

        if (mobiles.StartsWith(@"00"))
            mobiles = mobiles.Substring(2);

        using (var objWebClient = new NoKeepAliveWebClient())
        {
            var values = new NameValueCollection
            {
                ["username"] = username,
                ["password"] = password,
                ["action"] = "sendsms",
                ["from"] = senderName,
                ["to"] = mobiles,
                ["text"] = message
            };

            var returnResult = Encoding.UTF8.GetString(objWebClient.UploadValues("https://www.globesms.net/smshub/api.php", values));

            if (!returnResult.StartsWith("OK:"))
                throw new InvalidPluginExecutionException(returnResult);
        }
    }

    public string GetBalance(string username, string password)
    {
        ParameterValidator.RequireParameters(new[] { username, password });

        int balance;

        using (var objWebClient = new NoKeepAliveWebClient())
        {
            var values = new NameValueCollection
            {
                ["username"] = username,
                ["password"] = password,
                ["action"] = "ptsAvlb"
            };

            var strReturn = Encoding.UTF8.GetString(objWebClient.UploadValues("https://www.globesms.net/smshub/api.php", "POST", values));

            if (!strReturn.StartsWith("OK:"))
                throw new InvalidPluginExecutionException(strReturn);

            // Takes the text between the first and second colon, so "OK: 150" yields "150"; a
            // non-integer there is reported with the full reply.
            var result = strReturn.Split(':')[1].Trim();

            if (!int.TryParse(result, out balance))
                throw new InvalidPluginExecutionException(strReturn);
        }

        return balance.ToString();
    }
}
