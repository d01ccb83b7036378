/*
 * Declares the configuration contracts. A base contract carries the Consul address, and two
 * registration contracts extend it. The processor one adds a name, a version and a time-to-live;
 * the service one adds a name, an address, a version and a health check address. A separate
 * read-only search contract exposes an alias name, an Elasticsearch address and its own validity
 * check.
 */
using System;

namespace Common.ServiceInfrastructure.ConfigurationParts
{
    public interface IProcessorRegistrationConfiguration : IServiceDiscoveryConfiguration
    {
        string ProcessorName { get; set; }

        string ProcessorVersion { get; set; }

        TimeSpan TimeToLive { get; set; }
    }

    public interface IServiceRegistrationConfiguration : IServiceDiscoveryConfiguration
    {
        string ServiceName { get; set; }

        Uri ServiceUri { get; set; }

        string ServiceVersion { get; set; }

        Uri ServiceHealthCheckUri { get; set; }
    }

    public interface ISearchConfiguration
    {
        string OmniSearchAliasName { get; }
        Uri ElasticSearchUri { get; }
        bool IsValid();
    }

    public interface IServiceDiscoveryConfiguration
    {
        Uri ConsulUri { get; set; }
    }
}
