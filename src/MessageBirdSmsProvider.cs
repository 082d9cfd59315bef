/*
 * Sends an SMS and reads the balance through the MessageBird client library, using apiId as the
 * access key for each new client; apiSecret is not used. Library error responses are turned into
 * InvalidPluginExecutionException.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xrm.Sdk;
using MessageBird;
using MessageBird.Exceptions;
using MessageBird.Objects;

/// <summary>
/// A provider implementation that uses MessageBird.
/// </summary>
internal sealed class MessageBirdSmsProvider : ISmsGateway
{
    #region ISmsGateway members

    /// <summary>
    /// Implementation of the <see cref="ISmsGateway.SendSms"/> method.
    /// </summary>
    public void SendSms(string apiId, string apiSecret, string from, string to, string messageBody, string reference = null)
    {
        ParameterValidator.RequireParameters(new[] { apiId, from });
        // Every non-digit is removed so the number can be parsed as a long, e.g. "+31 (6) 123"
        // becomes "316123".
        to = Regex.Replace(to, "\\D", "");

        var client = Client.CreateDefault(apiId);
        try
        {
            // A recipient with no digits makes long.Parse throw FormatException, which is not
            // converted the way ErrorException is.
            client.SendMessage(from, messageBody, new long[] { long.Parse(to) },
                new MessageOptionalArguments() { Reference = reference });
        }
        catch (ErrorException err)
        {
            throw new InvalidPluginExecutionException(err.HasErrors ? err.Errors.First().Description : err.Message);
        }
    }

    /// <summary>
    /// Implementation of the <see cref="ISmsGateway.GetBalance"/> method.
    /// </summary>
    public string GetBalance(string apiId, string apiSecret)
    {
        ParameterValidator.RequireParameters(new[] { apiId });
        var client = Client.CreateDefault(apiId);
        var result = client.Balance();
        // Amount and type are joined by one space.
        return result.Amount + " " + result.Type;
    }

    #endregion ISmsGateway members
}
