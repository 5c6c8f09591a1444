// Stand-in for the maker's Framework library: the client host that opens a WCF channel to a
// hosted service.

using System;
using System.ServiceModel;
using Framework.Common.ServiceModel;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Opens a channel of contract T over BasicHttpBinding to the hosted service's address and
    /// closes it on Dispose.
    /// </summary>
    public class CommunicationClientHost<T> : IDisposable
    {
        private readonly ChannelFactory<T> _factory;

        public CommunicationClientHost(HostedService hostedService)
        {
            var address = string.Format("http://{0}:{1}/{2}", hostedService.ServerName, hostedService.Port, hostedService.EndpointName);
            _factory = new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(address));
            Channel = _factory.CreateChannel();
        }

        public T Channel { get; private set; }

        public void Dispose()
        {
            Close((ICommunicationObject)Channel);
            Close(_factory);
        }

        private static void Close(ICommunicationObject communicationObject)
        {
            if (communicationObject.State == CommunicationState.Faulted)
            {
                communicationObject.Abort();
                return;
            }
            try
            {
                communicationObject.Close();
            }
            catch (CommunicationException)
            {
                communicationObject.Abort();
            }
            catch (TimeoutException)
            {
                communicationObject.Abort();
            }
        }
    }
}
