// The common part of the gateways' stand-ins: the accounts that whoever starts them gives, the
// rule every gateway applies to a message, and the outbox where an accepted one is kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Gateways
{
    public sealed record Account(string User, string Password, decimal Balance)
    {
        public decimal Balance { get; set; } = Balance;
    }

    public sealed record Message(string Sender, string Recipient, string Text);

    public enum Outcome
    {
        Sent,
        WrongCredentials,
        NoCredit,
        BadRecipient,
    }

    public abstract class StandIn
    {
        protected StandIn(params Account[] accounts)
        {
            Accounts = accounts.ToList();
        }

        public List<Account> Accounts { get; }
        public List<Message> Outbox { get; } = new List<Message>();
        public abstract string[] Hosts { get; }

        internal abstract Response Handle(Request request);

        protected Account Find(string user, string password = null) =>
            Accounts.FirstOrDefault(a => a.User == user && (password == null || a.Password == password));

        /// <summary>
        /// A message from a known account, with credit, to a recipient with digits, with text,
        /// takes one credit and goes to the outbox.
        /// </summary>
        protected Outcome Send(Account account, string sender, string recipient, string text)
        {
            lock (Outbox)
            {
                if (account == null)
                    return Outcome.WrongCredentials;
                if (account.Balance < 1)
                    return Outcome.NoCredit;
                if (recipient == null || !recipient.Any(char.IsDigit) || string.IsNullOrEmpty(text))
                    return Outcome.BadRecipient;
                account.Balance -= 1;
                Outbox.Add(new Message(sender, recipient, text));
                return Outcome.Sent;
            }
        }
    }

    internal sealed class Request
    {
        public string Host { get; private set; }
        public string Method { get; private set; }
        public string Path { get; private set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body { get; private set; }

        /// <summary>
        /// The path without its query.
        /// </summary>
        public string Route => Path.Split('?')[0];

        public Dictionary<string, string> Query => Form(Path.Contains("?") ? Path.Substring(Path.IndexOf('?') + 1) : "");

        /// <summary>
        /// The fields of an application/x-www-form-urlencoded body.
        /// </summary>
        public Dictionary<string, string> Fields => Form(Body);

        internal static async Task<Request> Read(Stream stream, string host)
        {
            var lines = (await GatewayProxy.ReadHead(stream)).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var start = lines[0].Split(' ');
            var request = new Request { Host = host, Method = start[0], Path = start[1] };
            foreach (var line in lines.Skip(1))
                request.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
            // The body is read only by its Content-Length. A request sent with chunked transfer
            // coding reads as an empty body here, where an HTTP/1.1 server would decode the
            // chunks.
            var body = new byte[request.Headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
            for (var read = 0; read < body.Length;)
                read += await stream.ReadAsync(body, read, body.Length - read);
            request.Body = Encoding.UTF8.GetString(body);
            return request;
        }

        private static Dictionary<string, string> Form(string text) =>
            text.Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
    }

    internal sealed record Response(int Status, string ContentType, string Body)
    {
        public static Response Text(string body, int status = 200) => new Response(status, "text/plain", body);

        public static Response Json(object body, int status = 200) => new Response(status, "application/json", System.Text.Json.JsonSerializer.Serialize(body));

        public static Response Xml(string body, int status = 200) => new Response(status, "text/xml", body);
    }
}
