/*
 * Contract for a REST client: it exposes the access key, endpoint, version strings and proxy
 * injector, and offers create, retrieve, update and delete on Resource subtypes. Create and
 * Retrieve return the type they receive.
 */
using MessageBird.Resources;
using MessageBird.Net.ProxyConfigurationInjector;

namespace MessageBird.Net
{
    internal interface IRestClient
    {
        string AccessKey { get; }
        string Endpoint { get; }
        IProxyConfigurationInjector ProxyConfigurationInjector { get; }
        string ApiVersion { get; }
        string ClientVersion { get; }
        string UserAgent { get; }

        T Create<T>(T resource) where T : Resource;
        T Retrieve<T>(T resource) where T : Resource;
        void Update(Resource resource);
        void Delete(Resource resource);
    }
}
