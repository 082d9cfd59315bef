// Stand-in for the MessageBird .NET SDK's objects that the provider and the vendored
// ErrorException use.
namespace MessageBird.Objects
{
    internal class Error
    {
        public ErrorCode Code { get; set; }
        public string Description { get; set; }
        public string Parameter { get; set; }
    }

    internal class Balance
    {
        public string Payment { get; set; }
        public string Type { get; set; }
        public decimal Amount { get; set; }
    }

    internal class MessageOptionalArguments
    {
        public string Reference { get; set; }
    }
}
