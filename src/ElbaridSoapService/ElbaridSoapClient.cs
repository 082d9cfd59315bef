/*
 * Builds SOAP 1.1 requests for an SMS web service and returns the text of the matching Result
 * element in each reply. The header carries the AuthHeader and the body carries an element named
 * after the action. Both are filled by reflecting over public fields, so the field names of
 * AuthHeader and Sms are the element names sent. Each request uses a new NoKeepAliveWebClient and
 * UTF-8 text.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ElbaridSoapService
{
    public class AuthHeader
    {
        public string username;
        public string password;
    }

    public class Sms
    {
        public string phoneNumber;
        public string message;
        public string unicodeMessage;
        public string sms_type_id;
        public string notify;
        public string senderId;
        public string priority;
        public string vbIdTime;
    }

    /// <summary>
    /// A SOAP 1.1 envelope whose header and body are fixed when it is made.
    /// </summary>
    internal sealed class SoapEnvelope : ISoapEnvelope
    {
        internal static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly XElement header;
        private readonly XElement body;

        public SoapEnvelope(XElement header, XElement body)
        {
            this.header = header;
            this.body = body;
        }

        public string GetEnvelope()
        {
            // DisableFormatting writes the envelope on one line, with no indentation added.
            return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Header", header), new XElement(Soap + "Body", body))).ToString(SaveOptions.DisableFormatting);
        }
    }

    /// <summary>
    /// The Elbarid SMS web service; each operation answers with the gateway's text reply.
    /// </summary>
    public class ElbaridSoapClient
    {
        internal const string Url = "https://www.elbarid.com/SmsWebService/Service.asmx";
        internal static readonly XNamespace Ns = "http://www.elbarid.com/";
        private readonly AuthHeader authHeader;

        public ElbaridSoapClient(AuthHeader authHeader)
        {
            this.authHeader = authHeader;
        }

        public string TemplateSms(Sms sms) => SendRequest("TemplateSms", Fields("sms", sms));

        public string BalanceCheck() => SendRequest("BalanceCheck");

        internal string SendRequest(string action, params XElement[] content)
        {
            ISoapEnvelope envelope = new SoapEnvelope(Fields("AuthHeader", authHeader), new XElement(Ns + action, content));
            using (var webClient = new NoKeepAliveWebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                // The SOAPAction value is the namespace followed by the action, in double quotes.
                webClient.Headers["SOAPAction"] = "\"" + Ns + action + "\"";
                var reply = XDocument.Parse(webClient.UploadString(Url, envelope.GetEnvelope()));
                // The reply must hold exactly one element named after the action plus Result, such
                // as TemplateSmsResult; Single throws when there are none or several.
                return reply.Descendants(Ns + (action + "Result")).Single().Value;
            }
        }

        private static XElement Fields(string name, object value)
        {
            // Each public field becomes a child element, in the order GetFields gives, with its
            // value as text. A null field gives an empty element, and properties are not sent at
            // all.
            return new XElement(Ns + name, value.GetType().GetFields().Select(f => new XElement(Ns + f.Name, f.GetValue(value))));
        }
    }
}
