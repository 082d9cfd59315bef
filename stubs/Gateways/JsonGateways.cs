// Stand-ins for the gateways with JSON APIs: SmsGlobal (api.smsglobal.com, its MAC authorization
// checked), MessageBird (rest.messagebird.com), Mitto (api.mitto.ch, rest.mittoapi.com and the
// balance service rosy-api.mitto.ch) and Altiria (www.altiria.net).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Gateways
{
    public sealed class SmsGlobal : StandIn
    {
        public SmsGlobal(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "api.smsglobal.com" };

        internal override Response Handle(Request request)
        {
            var account = Authorized(request);
            if (account == null)
                return Response.Json(new { error = "Unauthorized" }, 401);
            if (request.Route == "/v2/user/credit-balance")
                return Response.Json(new { balance = account.Balance, currency = "AUD" });
            var sms = JsonDocument.Parse(request.Body).RootElement;
            var destination = sms.GetProperty("destination").GetString();
            switch (Send(account, sms.GetProperty("origin").GetString(), destination, sms.GetProperty("message").GetString()))
            {
                case Outcome.Sent:
                    return Response.Json(new { messages = new[] { new { id = Outbox.Count, outgoing_id = Outbox.Count, origin = sms.GetProperty("origin").GetString(), destination, message = sms.GetProperty("message").GetString(), status = "sent" } } });
                case Outcome.NoCredit:
                    return Response.Json(new { errors = new { message = "Insufficient credit" } }, 402);
                default:
                    return Response.Json(new { errors = new { destination = "Invalid destination" } }, 400);
            }
        }

        /// <summary>
        /// The account whose key is the MAC id and whose secret signs the request as received.
        /// </summary>
        private Account Authorized(Request request)
        {
            if (!request.Headers.TryGetValue("Authorization", out var header))
                return null;
            var parts = Regex.Matches(header, "(\\w+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            var account = parts.TryGetValue("id", out var id) ? Find(id) : null;
            if (account == null || !parts.ContainsKey("ts") || !parts.ContainsKey("nonce") || !parts.ContainsKey("mac"))
                return null;
            var signed = parts["ts"] + "\n" + parts["nonce"] + "\n" + request.Method + "\n" + request.Path + "\n" + request.Host + "\n443\n\n";
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(account.Password)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signed))) == parts["mac"] ? account : null;
        }
    }

    public sealed class MessageBird : StandIn
    {
        public MessageBird(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "rest.messagebird.com" };

        internal override Response Handle(Request request)
        {
            request.Headers.TryGetValue("Authorization", out var header);
            var account = header != null && header.StartsWith("AccessKey ") ? Find(header.Substring("AccessKey ".Length)) : null;
            if (request.Route == "/balance")
                return account == null ? Error(2, "Request not allowed (incorrect access_key)", "access_key", 401) : Response.Json(new { payment = "prepaid", type = "credits", amount = account.Balance });
            var message = JsonDocument.Parse(request.Body).RootElement;
            var recipients = message.GetProperty("recipients").EnumerateArray().Select(r => r.GetRawText()).ToArray();
            switch (Send(account, message.GetProperty("originator").GetString(), string.Join(",", recipients), message.GetProperty("body").GetString()))
            {
                case Outcome.Sent: return Response.Json(new { id = Guid.NewGuid().ToString("N"), originator = message.GetProperty("originator").GetString(), body = message.GetProperty("body").GetString() }, 201);
                case Outcome.WrongCredentials: return Error(2, "Request not allowed (incorrect access_key)", "access_key", 401);
                case Outcome.NoCredit: return Error(25, "Not enough balance", null, 402);
                default: return Error(9, "no (correct) recipients found", "recipients", 422);
            }
        }

        private static Response Error(int code, string description, string parameter, int status) =>
            Response.Json(new { errors = new[] { new { code, description, parameter } } }, status);
    }

    /// <summary>
    /// Both Mitto APIs and their balance service: an account's user is its API key and its
    /// password the balance password.
    /// </summary>
    public sealed class Mitto : StandIn
    {
        public Mitto(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "api.mitto.ch", "rest.mittoapi.com", "rosy-api.mitto.ch" };

        internal override Response Handle(Request request)
        {
            if (request.Host == "rosy-api.mitto.ch")
            {
                var holder = Accounts.FirstOrDefault(a => a.Password == request.Query["balancepassword"]);
                return holder == null ? Response.Json(new { error = "Invalid balance password" }, 401) : Response.Json(new { RemainingBalance = holder.Balance });
            }
            var sms = JsonDocument.Parse(request.Body).RootElement;
            if (request.Host == "api.mitto.ch")
            {
                var outcome = Send(Find(sms.GetProperty("key").GetString()), sms.GetProperty("from").GetString(), sms.GetProperty("to").GetString(), sms.GetProperty("message").GetString());
                return Response.Text(outcome == Outcome.Sent ? "0" : outcome == Outcome.WrongCredentials ? "1" : outcome == Outcome.NoCredit ? "3" : "4");
            }
            request.Headers.TryGetValue("X-Mitto-API-Key", out var key);
            switch (Send(Find(key), sms.GetProperty("from").GetString(), sms.GetProperty("to").GetString(), sms.GetProperty("text").GetString()))
            {
                case Outcome.Sent: return Response.Json(new { id = Guid.NewGuid().ToString("N"), responseCode = "0", responseText = "Success" });
                case Outcome.WrongCredentials: return Response.Json(new { id = (string)null, responseCode = "1", responseText = "Not Authorized" });
                case Outcome.NoCredit: return Response.Json(new { id = (string)null, responseCode = "3", responseText = "Insufficient Balance" });
                default: return Response.Json(new { id = (string)null, responseCode = "4", responseText = "Invalid Receiver" });
            }
        }
    }

    public sealed class Altiria : StandIn
    {
        public Altiria(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "www.altiria.net" };

        internal override Response Handle(Request request)
        {
            var body = JsonDocument.Parse(request.Body).RootElement;
            var credentials = body.GetProperty("credentials");
            var account = Find(credentials.GetProperty("login").GetString(), credentials.GetProperty("passwd").GetString());
            if (request.Route == "/apirest/ws/getCredit")
                return Response.Json(account == null ? (object)new { status = "020" } : new { status = "000", credit = account.Balance.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) });
            var message = body.GetProperty("message");
            var sender = message.TryGetProperty("senderId", out var id) ? id.GetString() : null;
            // Only the first entry of destination is sent to, while Altiria's API takes a list of
            // numbers and sends to each one.
            switch (Send(account, sender, body.GetProperty("destination")[0].GetString(), message.GetProperty("msg").GetString()))
            {
                case Outcome.Sent: return Response.Json(new { status = "000" });
                case Outcome.WrongCredentials: return Response.Json(new { status = "020" });
                case Outcome.NoCredit: return Response.Json(new { status = "019" });
                default: return Response.Json(new { status = "010" });
            }
        }
    }
}
