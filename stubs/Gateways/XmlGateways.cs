// Stand-ins for the gateways with XML APIs: ElBarid's SOAP 1.1 web service (www.elbarid.com, the
// TemplateSms and BalanceCheck actions) and Grapevine (bms27.vine.co.za).
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Gateways
{
    public sealed class Elbarid : StandIn
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://www.elbarid.com/";

        public Elbarid(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "www.elbarid.com" };

        internal override Response Handle(Request request)
        {
            var envelope = XDocument.Parse(request.Body);
            var header = envelope.Descendants(Ns + "AuthHeader").Single();
            var account = Find((string)header.Element(Ns + "username"), (string)header.Element(Ns + "password"));
            var action = request.Headers["SOAPAction"].Trim('"').Substring(Ns.NamespaceName.Length);
            string result;
            if (action == "BalanceCheck")
            {
                result = account == null ? "-1#!#Invalid username or password" : account.Balance.ToString("0", CultureInfo.InvariantCulture) + "#!#OK";
            }
            else
            {
                var sms = envelope.Descendants(Ns + "sms").Single();
                var text = (string)sms.Element(Ns + "sms_type_id") == "3" ? (string)sms.Element(Ns + "unicodeMessage") : (string)sms.Element(Ns + "message");
                switch (Send(account, (string)sms.Element(Ns + "senderId"), (string)sms.Element(Ns + "phoneNumber"), text))
                {
                    case Outcome.Sent: result = "0#!#Message sent"; break;
                    case Outcome.WrongCredentials: result = "1#!#Invalid username or password"; break;
                    case Outcome.NoCredit: result = "2#!#Insufficient balance"; break;
                    default: result = "3#!#Invalid phone number"; break;
                }
            }
            return Response.Xml(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(Ns + (action + "Response"), new XElement(Ns + (action + "Result"), result))))).ToString());
        }
    }

    public sealed class Grapevine : StandIn
    {
        public Grapevine(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "bms27.vine.co.za" };

        internal override Response Handle(Request request)
        {
            var message = XDocument.Parse(request.Body).Root;
            var recipients = message.Element("recipientList");
            var account = Find((string)message.Element("affiliateCode"), (string)message.Element("authenticationCode"));
            switch (Send(account, null, (string)recipients.Element("recipient")?.Element("msisdn"), (string)recipients.Element("message")))
            {
                case Outcome.Sent: return Result("0", "Message accepted");
                case Outcome.WrongCredentials: return Result("1", "Authentication failed");
                case Outcome.NoCredit: return Result("2", "Insufficient credit");
                default: return Result("3", "Invalid msisdn");
            }
        }

        private static Response Result(string code, string text) =>
            Response.Xml(new XElement("gviRequestResult", new XElement("resultCode", code), new XElement("resultText", text)).ToString());
    }
}
