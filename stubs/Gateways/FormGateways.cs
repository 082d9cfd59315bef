// Stand-ins for the gateways that take form posts: GlobeSMS (www.globesms.net), Mobily
// (www.mobily.ws) and MobiShastra (mshastra.com), each answering in its API's own text replies.
using System.Globalization;

namespace Gateways
{
    public sealed class GlobeSms : StandIn
    {
        public GlobeSms(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "www.globesms.net" };

        internal override Response Handle(Request request)
        {
            var fields = request.Fields;
            var account = Find(fields["username"], fields["password"]);
            if (fields["action"] == "ptsAvlb")
                return Response.Text(account == null ? "ERR: Invalid username or password" : "OK: " + account.Balance.ToString("0", CultureInfo.InvariantCulture));
            switch (Send(account, fields["from"], fields["to"], fields["text"]))
            {
                case Outcome.Sent: return Response.Text("OK: " + Outbox.Count);
                case Outcome.WrongCredentials: return Response.Text("ERR: Invalid username or password");
                case Outcome.NoCredit: return Response.Text("ERR: Insufficient credit");
                default: return Response.Text("ERR: Invalid destination number");
            }
        }
    }

    public sealed class Mobily : StandIn
    {
        public Mobily(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "www.mobily.ws" };

        internal override Response Handle(Request request)
        {
            var fields = request.Fields;
            if (request.Route == "/api/balance.php")
            {
                var holder = Find(fields["mobile"]);
                if (holder == null)
                    return Response.Text("1");
                return Response.Text(holder.Password != fields["password"] ? "2" : "1000/" + holder.Balance.ToString("0", CultureInfo.InvariantCulture));
            }
            if (Find(fields["mobile"]) == null)
                return Response.Text("4");
            switch (Send(Find(fields["mobile"], fields["password"]), fields["sender"], fields["numbers"], fields["msg"]))
            {
                case Outcome.Sent: return Response.Text("1");
                case Outcome.WrongCredentials: return Response.Text("5");
                case Outcome.NoCredit: return Response.Text("3");
                default: return Response.Text("15");
            }
        }
    }

    public sealed class MobiShastra : StandIn
    {
        public MobiShastra(params Account[] accounts) : base(accounts)
        {
        }

        public override string[] Hosts => new[] { "mshastra.com" };

        internal override Response Handle(Request request)
        {
            var fields = request.Fields;
            var account = Find(fields["user"], fields["pwd"]);
            if (request.Route == "/balance.asp")
                return Response.Text(account == null ? "Invalid Username or Password" : "Your balance is " + account.Balance.ToString("0", CultureInfo.InvariantCulture) + " SMS");
            switch (Send(account, fields["senderid"], fields["mobileno"], fields["msgtext"]))
            {
                case Outcome.Sent: return Response.Text(fields["mobileno"] + ",Send Successful");
                case Outcome.WrongCredentials: return Response.Text("Invalid Password");
                case Outcome.NoCredit: return Response.Text("No sufficient credit");
                default: return Response.Text(fields["mobileno"] + ",Invalid Mobile No");
            }
        }
    }
}
