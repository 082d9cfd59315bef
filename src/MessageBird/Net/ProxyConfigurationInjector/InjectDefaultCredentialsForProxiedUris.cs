using System.Net;

namespace MessageBird.Net.ProxyConfigurationInjector
{
    /// <summary>
    /// This proxy configuration injector will inject the default credentials to the webproxy object. This is useful to enable NTLM authentication.
    /// </summary>
    internal class InjectDefaultCredentialsForProxiedUris : InjectCredentialsForProxiedUris
    {
        /// <summary>
        /// Construct the injector with default credentials.
        /// </summary>
        public InjectDefaultCredentialsForProxiedUris() : base(CredentialCache.DefaultCredentials)
        { }
    }
}
