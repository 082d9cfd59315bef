/// <summary>
/// Maps each GatewayKind to a newly made ISmsGateway sender on every call; a kind the switch
/// doesn't list gives null, so callers must check the result before using it.
/// </summary>
internal static class GatewayRegistry
{
    public static ISmsGateway GetProvider(GatewayKind kind)
    {
        switch (kind)
        {
            case GatewayKind.GlobeSMS: return new GlobeSmsSender();
            case GatewayKind.Mobily: return new MobilySmsSender();
            case GatewayKind.MobiShastra: return new MobiShastraGateway();
            case GatewayKind.ElBarid: return new ElbaridSmsProvider();
            case GatewayKind.SmsGlobal: return new SmsGlobalGateway();
            case GatewayKind.MessageBird: return new MessageBirdSmsProvider();
            case GatewayKind.Mitto: return new MittoSmsProvider();
            case GatewayKind.MittoV2: return new MittoSmsClient();
            case GatewayKind.Altiria: return new AltiriaSmsClient();
            case GatewayKind.Grapevine: return new GviSmsProvider();
            default: return null;
        }
    }
}
