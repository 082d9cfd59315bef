/*
 * Sends SMS and reads the balance through an SmsGlobalClient created for "v2" with the given
 * credentials, after normalizing the destination to bare digits. A send fails with
 * InvalidPluginExecutionException unless the first reported message status is "sent".
 */
using Microsoft.Xrm.Sdk;
using System.Text.RegularExpressions;

internal sealed class SmsGlobalGateway : ISmsGateway
{
    public void SendSms(string username, string password, string senderId, string destination, string messageBody, string scheduled = null)
    {
        ParameterValidator.RequireParameters(new string[] { username, password, senderId });

        destination = Regex.Replace(destination, @"\D", "");

        if (destination.StartsWith("00"))
            destination = destination.Substring(2);

        string response;

        var sms = new SmsGlobalClient("v2", username, password);
        // Only the first message entry is inspected, even if more are returned.
        response = sms.Send(senderId, destination, messageBody).Messages[0].Status;

        // The comparison is case-sensitive and exact, so any other status is thrown as the
        // message.
        if (response != "sent")
            throw new InvalidPluginExecutionException(response);
    }

    public string GetBalance(string username, string password)
    {
        ParameterValidator.RequireParameters(new string[] { username, password });

        var sms = new SmsGlobalClient("v2", username, password);
        var balance = sms.GetBalance();

        // For example, Balance 12.5 and Currency "AUD" give "12.5 AUD".
        return string.Format("{0} {1}", balance.Balance, balance.Currency);
    }
}
