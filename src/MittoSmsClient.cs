/*
 * Sends text messages through an HTTP SMS gateway and reads the account balance. SendSms cleans
 * the phone number, builds an SmsMessage, serializes it to JSON and posts it. It then parses an
 * SmsResponse and treats any response code other than "0" as a failure. GetBalance issues a GET
 * keyed by the balance password and returns the remaining balance as text, or the raw error body
 * when the server answered with an error status. Each call creates and disposes its own web
 * client, so no state is shared between calls.
 */
using System;
using System.Linq;
using System.Net;
using Microsoft.Xrm.Sdk;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

internal sealed class MittoSmsClient : ISmsGateway
{
    /// <summary>
    /// Posts one message to the gateway.
    /// </summary>
    public void SendSms(string username, string password, string sender, string mobilephoneRaw, string message, string reference = null)
    {
        string body;
        SmsResponse deserialized;
        // Only username and sender are checked, and the check runs before any network work.
        ParameterValidator.RequireParameters(username, sender);

        // Every non-digit is removed, so "+41 79 123-45" becomes "417912345"; a null number makes
        // Regex.Replace throw ArgumentNullException.
        var mobilephone = Regex.Replace(mobilephoneRaw, @"\D", "");


        using (WebClient webClientPost = new NoKeepAliveWebClient())
        {
            webClientPost.Encoding = Encoding.UTF8;
            webClientPost.BaseAddress = "https://rest.mittoapi.com/";

            //Only set content type when doing POST
            webClientPost.Headers[HttpRequestHeader.ContentType] = "application/json;charset=utf-8;";


            // The username argument is sent as the API key header rather than as a login name.
            webClientPost.Headers["X-Mitto-API-Key"] = username;

            SmsMessage smsMessage = new SmsMessage()
            {
                Text = message,
                From = sender,
                To = mobilephone,

                //If any unicode characters are included, 
                //make sure to include option unicode, 
                //to avoid your messages getting slipped.
                //https://mittomessaging.atlassian.net/wiki/spaces/developers/pages/98699/API+Reference#option_unicode
                MessageType = IsUnicode(message) ? "Unicode" : null,

            };

            using (MemoryStream jsonSerializerMemoryStream = new MemoryStream())
            {
                new DataContractJsonSerializer(smsMessage.GetType()).WriteObject(jsonSerializerMemoryStream, smsMessage);
                body = Encoding.UTF8.GetString(jsonSerializerMemoryStream.ToArray());

            }

            //send message
            try
            {

                // The relative path resolves against BaseAddress; an HTTP error status raises
                // WebException, which is caught below.
                String response = webClientPost.UploadString("sms.json", "POST", body);

                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(response)))
                {

                    ms.Position = 0;
                    // An HTTP success is not enough: the parsed body must carry response code "0",
                    // otherwise the gateway's response text becomes the exception message.
                    deserialized = (SmsResponse)new DataContractJsonSerializer(typeof(SmsResponse)).ReadObject(ms);
                    //if return code is not 0, the message was not send
                    if (deserialized.ResponseCode != "0")
                        throw new InvalidPluginExecutionException(deserialized.ResponseText);
                }
            }
            catch (WebException ex)
            {
                // Transport errors are rewrapped as InvalidPluginExecutionException so the plugin
                // host reports the error text.
                throw new InvalidPluginExecutionException(ex.Message);
            }
        }

    }

    private static bool IsUnicode(string text)
    {
        // Any character above 127, such as "é" at 233, marks the text as non-ASCII and selects the
        // Unicode message type.
        return text.Any(c => c > 127);
    }

    [DataContract]
    public class SmsMessage
    {

        [DataMember(Name = "text")]
        public string Text;

        [DataMember(Name = "from")]
        public string From;

        [DataMember(Name = "to")]
        public string To;

        /// <summary>
        /// DataContractJsonSerializer writes null members by default, so plain ASCII text is sent
        /// with a null type.
        /// </summary>
        [DataMember(Name = "type")]
        public string MessageType;
    }


    [DataContract]
    public class SmsResponse
    {
        private string id;
        private string responseCode;
        private string responseText;

        [DataMember(Name = "id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember(Name = "responseCode")]
        public string ResponseCode
        {
            get { return responseCode; }
            set { responseCode = value; }
        }

        [DataMember(Name = "responseText")]
        public string ResponseText
        {
            get { return responseText; }
            set { responseText = value; }
        }
    }



    [DataContract]
    public class BalanceResponse
    {

        [DataMember(Name = "RemainingBalance")]
        public double RemainingBalance;
    }

    public string GetBalance(string username, string balancePassword)
    {
        // Only the balance password is required, because it alone identifies the account in the
        // query.
        ParameterValidator.RequireParameters(balancePassword);
      string json;
        using (WebClient webClientGet = new NoKeepAliveWebClient())
        {

            webClientGet.Encoding = Encoding.UTF8;
            webClientGet.BaseAddress = "https://rosy-api.mitto.ch";

            webClientGet.Headers[HttpRequestHeader.Accept] = "application/json";
           
            try
            {
                // Escaping the password keeps characters such as "&" or "=" from splitting the
                // query string.
                var response = webClientGet.DownloadString("/customers/checkbalance/?balancepassword=" + Uri.EscapeDataString(balancePassword) + "&format=json");
                // ToString formats with the current culture, so 12.5 may come back as "12,5".
                json = JsonSerializerHelper.DeserializeFromJson<BalanceResponse>(response).RemainingBalance.ToString();

            }
            catch (Exception wex)
            {
                // If the server sent an error status with a body, that body becomes the return
                // value instead of an exception; every other failure is rethrown with its original
                // stack.
                var responseEx = wex as WebException;
                if (responseEx != null && responseEx.Response != null)
                {
                    using (var stream = responseEx.Response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        json = reader.ReadToEnd();
                    }
                }
                else
                    throw;
            }


        }
        return json;
     }
}
