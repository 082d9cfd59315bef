using System;
using System.Net;

namespace MessageBird.Net.ProxyConfigurationInjector
{
    /// <summary>
    /// This interface is used to inject proxy configurations into the WebProxy object.
    /// </summary>
    internal interface IProxyConfigurationInjector
    {
        /// <summary>
        /// This method is called by our RestClient for every request we make. The returned IWebProxy will be set on the httpWebRequest object.
        /// </summary>
        /// <param name="webProxy">This webProxy object is the WebProxy object which would be used if the injector would not be called. This object should never be Null.</param>
        /// <param name="uri">This is the to be requested uri</param>
        /// <returns>Should never return a Null value! The WebProxy object which should be used for this request.</returns>
        IWebProxy InjectProxyConfiguration(IWebProxy webProxy, Uri uri);
    }
}
