internal interface ISmsGateway
{
    /// <summary>
    /// Credentials are passed on every call. reference may be left out and is then null.
    /// </summary>
    void SendMessage(string userName, string password, string sender, string recipient, string message, string reference = null);
    string BuildSignature(string key, string data);
}
