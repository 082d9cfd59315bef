/*
 * Sends an SMS and reads the account balance through a SOAP client that authenticates with an
 * AuthHeader built from apiId and apiSecret. Each call builds its own client, so no state is
 * shared between calls. Both methods read the reply text before the "#!#" marker: for a send it is
 * a status that must equal "0", and for a balance it is the value returned.
 */
using ElbaridSoapService;
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;

/// <summary>
/// A provider implementation that uses Elbarid.
/// </summary>
internal sealed class ElbaridSmsProvider : ISmsGateway
{
    #region ISmsGateway members

    /// <summary>
    /// Implementation of the <see cref="ISmsGateway.SendSms"/> method.
    /// </summary>
    public void SendSms(string apiId, string apiSecret, string from, string to, string messageBody, string reference)
    {
        // Only apiId, apiSecret and from are passed for checking; to and messageBody are not.
        ParameterValidator.RequireParameters(new[] { apiId, apiSecret, from });

        var header = new AuthHeader()
        {
            password = apiSecret,
            username = apiId
        };
        var sms = new Sms()
        {
            phoneNumber = to,
            message = messageBody,
            unicodeMessage = "",
            sms_type_id = "1",
            notify = "0",
            senderId = from,
            priority = "2",
            vbIdTime = reference
        };
        // Any character above 127 switches the message to type "3" with a hex copy in
        // unicodeMessage; pure ASCII text keeps type "1" and an empty unicodeMessage.
        if (IsUnicode(messageBody))
        {
            sms.unicodeMessage = ConvertToHex(messageBody);
            sms.sms_type_id = "3";
        }
        var submitClient = new ElbaridSoapClient(header);
        var res = submitClient.TemplateSms(sms);
        // The gateway replies with a status code followed by "#!#"; a reply without the marker is
        // an error.
        var result = res.IndexOf("#!#", StringComparison.Ordinal);

        // For example a reply of "0#!#..." passes, while "5#!#..." throws with the full reply as
        // the exception message.
        if (result < 0 || !res.Substring(0, result).Equals("0"))
            throw new InvalidPluginExecutionException(res);
    }
    #endregion ISmsGateway members

    /// <summary>
    /// Implementation of the <see cref="ISmsGateway.GetBalance"/> method.
    /// </summary>
    public string GetBalance(string apiId, string apiSecret)
    {
        ParameterValidator.RequireParameters(new[] { apiId, apiSecret });

        var header = new AuthHeader()
        {
            password = apiSecret,
            username = apiId
        };

        var balanceClient = new ElbaridSoapClient(header);
        var balanceResult = balanceClient.BalanceCheck();

        var index = balanceResult.IndexOf("#!#", StringComparison.Ordinal);
        // Without the marker the whole reply is returned as the balance text.
        if (index == -1)
            return balanceResult;

        var res = balanceResult.Substring(0, index);
        return res;
    }

    #region Helpers

    private static string ConvertToHex(string input)
    {
        // Each UTF-16 code unit becomes four lowercase hex digits, so "Aé" gives "004100e9".
        return string.Join("", from v in input select ((int)v).ToString("x4"));
    }

    private static bool IsUnicode(string input)
    {
        return input.Any(c => c > 127);
    }

    #endregion
}
