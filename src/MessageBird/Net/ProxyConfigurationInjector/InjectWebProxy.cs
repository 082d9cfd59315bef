using System;
using System.Net;

namespace MessageBird.Net.ProxyConfigurationInjector
{
    /// <summary>
    /// This proxy configuration injector injects the supplied IWebProxy into each request.
    /// </summary>
    internal class InjectWebProxy : IProxyConfigurationInjector
    {
        private readonly IWebProxy webProxyToInject;

        /// <summary>
        /// Constructs the webProxyToInject with the supplied IWebProxy.
        /// </summary>
        /// <param name="webProxyToInject">This is the proxy to inject into the requests.</param>
        public InjectWebProxy(IWebProxy webProxyToInject)
        {
            // The interface forbids returning null, so the proxy passed in here must not be null.
            this.webProxyToInject = webProxyToInject;
        }

        /// <summary>
        /// Returns the webProxyToInject which was specified. All other arguments are unused.
        /// </summary>
        /// <param name="webProxy"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        public IWebProxy InjectProxyConfiguration(IWebProxy webProxy, Uri uri)
        {
            // Both arguments are ignored: every request gets the same proxy, whatever its uri.
            return webProxyToInject;
        }
    }
}
