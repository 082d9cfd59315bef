/*
 * Sends text messages and reads the account balance through an HTTP form-post gateway,
 * implementing ISmsGateway. SendSms reduces the recipient to digits and rewrites any message
 * holding a non-ASCII character as four-digit hex code units. It then posts the message and
 * accepts only a reply of exactly "1"; ErrorCode turns other replies into readable text.
 * GetBalance parses the figure after a slash in the reply, or translates the reply through
 * BalanceErrorCode.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xrm.Sdk;

internal sealed class MobilySmsSender : ISmsGateway
{
    public void SendSms(string username, string password, string senderName, string mobiles, string message, string language = null)
    {
        ParameterValidator.RequireParameters(new[] { username, password, senderName });

        // Strips every non-digit and then drops a leading "00", so "00 44-20" becomes "4420".
        mobiles = Regex.Replace(mobiles, @"\D", "");

        if (mobiles.StartsWith(@"00"))
            mobiles = mobiles.Substring(2);

        // One character above 127 switches the whole message to hex form; pure ASCII text is sent
        // unchanged.
        if (IsUnicode(message))
            message = ToHex(message);

        using (var objWebClient = new NoKeepAliveWebClient())
        {
            var objval = new NameValueCollection
            {
                ["mobile"] = username,
                ["password"] = password,
                ["sender"] = senderName,
                ["applicationType"] = "61",
                ["numbers"] = mobiles,
                ["msg"] = message,
                ["lang"] = "3"
            };

            var returnResult = Encoding.UTF8.GetString(objWebClient.UploadValues("https://www.mobily.ws/api/msgSend.php", "POST", objval));

            if (returnResult != "1")
                throw new InvalidPluginExecutionException(ErrorCode(returnResult));
        }
    }

    public string GetBalance(string username, string password)
    {
        ParameterValidator.RequireParameters(new[] { username, password });

        int result;

        using (var objWebClient = new NoKeepAliveWebClient())
        {
            var objval = new NameValueCollection
            {
                ["mobile"] = username,
                ["password"] = password
            };

            var bytes = objWebClient.UploadValues("https://www.mobily.ws/api/balance.php", "POST", objval);

            var strReturn = Encoding.UTF8.GetString(bytes);

            // A reply containing a slash is read as a balance pair, and the part after the first
            // slash is used, so "40/250" gives 250. A reply without a slash is treated as an error
            // code.
            if (strReturn.Contains(@"/"))
            {
                strReturn = strReturn.Split('/')[1].Trim();

                if (!int.TryParse(strReturn, out result))
                    throw new InvalidPluginExecutionException(strReturn);
            }
            else
            {
                throw new InvalidPluginExecutionException(BalanceErrorCode(strReturn));
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Maps a send reply to readable text; unknown codes and unexpected replies come back
    /// unchanged, so the raw text still reaches the exception.
    /// </summary>
    private static string ErrorCode(string strErrorCode)
    {
        switch (strErrorCode)
        {
            case "1":
                return "Message has been sent";
            case "2":
                return "Balance = 0";
            case "3":
                return "Insufficient balance";
            case "4":
                return "user name number is not available";
            case "5":
                return "Password is incorrect";
            case "6":
                return "Web is not responding, try sending again";
            case "13":
                return "Sender Name is not accepted";
            case "14":
                return "Sender Name used in sending is not defined";
            case "15":
                return "Recipients numbers are incorrect or empty";
            case "16":
                return "Sender Name is empty";
            case "17":
                return "Message text is not encrypted correctly";
            case "18":
                return "Sending is stoped";
            case "19":
                return "applicationType not exist in the link";
            case "-1":
                return "Cannot connect to the server";
            case "-2":
                return "Cannot connect to database";
            default:
                return strErrorCode;
        }
    }

    /// <summary>
    /// Uses the same pattern for balance replies; codes "1" and "2" mean different things here than
    /// in ErrorCode.
    /// </summary>
    private static string BalanceErrorCode(string strErrorCode)
    {
        switch (strErrorCode)
        {
            case "1":
                return "Invalid username";
            case "2":
                return "Invalid password";
            case "-1":
                return "Could not connect to mobily server";
            case "-2":
                return "Could not connect to mobily database";
            default:
                return strErrorCode;
        }
    }

    /// <summary>
    /// Joins four hex digits per UTF-16 code unit, so "Hi" becomes "00480069"; a character outside
    /// the Basic Multilingual Plane comes out as its two surrogate units.
    /// </summary>
    private static string ToHex(string text)
    {
        var strReturn = string.Empty;

        for (var i = 0; i < text.Length; i++)
            strReturn += ToHex(Convert.ToChar(text.Substring(i, 1)));

        return strReturn;
    }

    /// <summary>
    /// Encoding.Unicode is little-endian, so byte 1 is the high byte and byte 0 the low one. For
    /// 'A' the bytes are 41 00, giving "0" + "41" = "041", which FormatString pads to "0041".
    /// </summary>
    private static string ToHex(char character)
    {
        var byt = Encoding.Unicode.GetBytes(Convert.ToString(character));
        return FormatString(byt[1].ToString(@"X") + byt[0].ToString(@"X2"));
    }

    /// <summary>
    /// Left-pads a hex string of one to four digits with zeros to length four; any other length
    /// yields an empty string.
    /// </summary>
    private static string FormatString(string strHex)
    {
        var strReturn = string.Empty;

        switch (strHex.Length)
        {
            case 2:
                strReturn = @"00" + strHex;
                break;
            case 3:
                strReturn = @"0" + strHex;
                break;
            case 4:
                strReturn = strHex;
                break;
            case 1:
                strReturn = @"000" + strHex;
                break;
        }

        return strReturn;
    }

    private static bool IsUnicode(string text)
    {
        return text.Any(c => c > 127);
    }
}
