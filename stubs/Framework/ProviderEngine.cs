// Stand-in for the maker's Framework library: the provider-engine service contract (IRequest)
// and the claim check, status report and real-time request that travel through it.

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Framework.Interfaces.CommonDataStructures;

namespace Framework.Interfaces.ProviderEngine
{
    /// <summary>
    /// The data-provider service: submit a request, poll its status, fetch or cancel it.
    /// </summary>
    [ServiceContract]
    public interface IRequest
    {
        [OperationContract(Action = "SubmitRequest")]
        ClaimCheck SubmitRequest(Message request);

        [OperationContract]
        TicketStatusReport GetRequestStatus(ClaimCheck claimCheck);

        [OperationContract]
        Message GetResults(ClaimCheck claimCheck);

        [OperationContract]
        void CancelRequest(ClaimCheck claimCheck);
    }

    /// <summary>
    /// Names one submitted request.
    /// </summary>
    [MessageContract]
    public class ClaimCheck
    {
        [MessageBodyMember]
        public string Ticket { get; set; }
    }

    /// <summary>
    /// The state of a request, with its result text when the provider answers at once.
    /// </summary>
    [MessageContract]
    public class TicketStatusReport
    {
        [MessageBodyMember(Order = 0)]
        public RequestState CurrentState { get; set; }

        [MessageBodyMember(Order = 1)]
        public string ImmediateResult { get; set; }
    }

    /// <summary>
    /// The states a request goes through.
    /// </summary>
    public enum RequestState
    {
        Pending,
        InProgress,
        Complete,
        Failed
    }

    /// <summary>
    /// Asks the real-time provider for the current values of some streams.
    /// </summary>
    [DataContract]
    public class RealTimeDataRequest
    {
        [DataMember]
        public bool RefreshImmediately { get; set; }

        [DataMember]
        public int RefreshIntervalSeconds { get; set; }

        [DataMember]
        public List<StreamIdentifier> Streams { get; set; }
    }
}
