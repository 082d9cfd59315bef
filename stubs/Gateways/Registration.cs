// Stands in for the vendor's registration (licence) service at api.registration.example: whatever
// it is asked under /sms/ or /v2/sms/, it refuses.
namespace Gateways
{
    public sealed class Registration : StandIn
    {
        public override string[] Hosts => new[] { "api.registration.example" };

        internal override Response Handle(Request request) =>
            Response.Json(new { Success = false, Message = "The registration service refuses this request.", Type = (string)null, Data = (object)null });
    }
}
