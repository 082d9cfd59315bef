/// <summary>
/// Gateway contract: SendSms takes an optional reference that defaults to null, and GetBalance
/// returns a string.
/// </summary>
internal interface ISmsGateway
{
    void SendSms(string userName, string password, string sender, string recipient, string message, string reference = null);
    string GetBalance(string userName, string password);
}
