// Stand-in for the maker's Framework library: the hosted-service description that names
// where a service listens (binding, server, port and endpoint).

namespace Framework.Common.ServiceModel
{
    /// <summary>
    /// The bindings a hosted service can use.
    /// </summary>
    public enum BindingType
    {
        BasicHttp
    }

    /// <summary>
    /// Where a service listens: http://ServerName:Port/EndpointName.
    /// </summary>
    public class HostedService
    {
        public string Binding { get; set; }

        public string ServerName { get; set; }

        public ushort Port { get; set; }

        public string EndpointName { get; set; }
    }
}
