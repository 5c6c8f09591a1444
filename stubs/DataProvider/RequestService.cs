// Stand-in for the data-provider service: the device provider and the real-time provider
// behind IRequest, answering from the data file, which is read again on every request.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Framework.Common.ProviderEngine;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.ProviderEngine;

namespace DataProvider
{
    /// <summary>
    /// Keeps the submitted requests by claim check and answers them from the data file.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RequestService : IRequest
    {
        private static readonly Guid DeviceProviderId = new Guid("3AC28141-E3EE-40AE-923F-C10E0DAABF71");
        private static readonly Guid RealTimeProviderId = new Guid("17F6D97C-F8E3-4474-A20E-E212C9AAE624");

        private readonly string _dataFile;
        private readonly Dictionary<string, object> _requests = new Dictionary<string, object>();

        public RequestService(string dataFile)
        {
            _dataFile = dataFile;
        }

        public ClaimCheck SubmitRequest(Message request)
        {
            var provider = request.Headers.GetHeader<Guid>("Provider", "");
            object parameter = null;
            if (provider == DeviceProviderId)
            {
                var parameters = ReadParameters(request, typeof(Dictionary<string, string>), typeof(string[]));
                parameter = new HashSet<string>((string[])parameters[0]);
            }
            else if (provider == RealTimeProviderId)
            {
                parameter = (RealTimeDataRequest)ReadParameters(request, typeof(RealTimeDataRequest), typeof(StreamIdentifier), typeof(List<StreamIdentifier>))[0];
            }

            var claimCheck = new ClaimCheck { Ticket = Guid.NewGuid().ToString() };
            if (parameter != null)
            {
                lock (_requests)
                {
                    _requests[claimCheck.Ticket] = parameter;
                }
            }
            return claimCheck;
        }

        public TicketStatusReport GetRequestStatus(ClaimCheck claimCheck)
        {
            var request = Find(claimCheck);
            if (request == null)
            {
                throw new FaultException("Unknown claim check.");
            }

            var realTimeRequest = request as RealTimeDataRequest;
            if (realTimeRequest == null)
            {
                return new TicketStatusReport { CurrentState = RequestState.Complete };
            }

            var devices = ReadDevices();
            var data = new RealTimeData();
            foreach (var stream in realTimeRequest.Streams ?? new List<StreamIdentifier>())
            {
                Device device;
                double value;
                if (devices.TryGetValue(stream.DeviceSignature, out device) && device.Topics.TryGetValue(stream.TopicSignature, out value))
                {
                    data.Add(new RealTimeValue
                    {
                        DeviceSignature = stream.DeviceSignature,
                        TopicSignature = stream.TopicSignature,
                        Value = value,
                        Timestamp = new Timestamp { UtcTime = DateTime.UtcNow },
                        DataQuality = DataQuality.Good,
                        DataErrorCode = DataErrorCode.None
                    });
                }
            }
            if (data.Count == 0)
            {
                return new TicketStatusReport { CurrentState = RequestState.Complete };
            }

            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new DataContractSerializer(typeof(RealTimeData)).WriteObject(writer, data);
            }
            return new TicketStatusReport { CurrentState = RequestState.Complete, ImmediateResult = text.ToString() };
        }

        public Message GetResults(ClaimCheck claimCheck)
        {
            var version = OperationContext.Current.IncomingMessageVersion;
            const string action = "GetResultsResponse";
            var tagIds = Find(claimCheck) as HashSet<string>;
            if (tagIds == null)
            {
                return Message.CreateMessage(version, action);
            }

            var devices = ReadDevices().Values
                .Where(device => device.Topics.Keys.Any(tagIds.Contains))
                .ToDictionary(device => device.Id, device => device.Name);
            return Message.CreateMessage(version, action, devices);
        }

        public void CancelRequest(ClaimCheck claimCheck)
        {
            lock (_requests)
            {
                _requests.Remove(claimCheck.Ticket ?? "");
            }
        }

        private object Find(ClaimCheck claimCheck)
        {
            object request;
            lock (_requests)
            {
                _requests.TryGetValue(claimCheck.Ticket ?? "", out request);
            }
            return request;
        }

        private static object[] ReadParameters(Message request, params Type[] knownTypes)
        {
            using (var reader = request.GetReaderAtBodyContents())
            {
                return (object[])new PayloadXml().Deserialize(reader.ReadOuterXml(), typeof(object[]), knownTypes);
            }
        }

        /// <summary>
        /// Reads lines "id|name|TOPIC=value|..." ('#' starts a comment line).
        /// </summary>
        private Dictionary<string, Device> ReadDevices()
        {
            var devices = new Dictionary<string, Device>();
            foreach (var line in File.ReadAllLines(_dataFile).Select(l => l.Trim()))
            {
                var fields = line.Split('|');
                if (line.Length == 0 || line.StartsWith("#") || fields.Length < 2)
                {
                    continue;
                }

                var device = new Device { Id = fields[0].Trim(), Name = fields[1].Trim() };
                foreach (var pair in fields.Skip(2).Select(field => field.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2))
                {
                    device.Topics[pair[0].Trim()] = double.Parse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                devices[device.Id] = device;
            }
            return devices;
        }

        private class Device
        {
            public string Id;
            public string Name;
            public readonly Dictionary<string, double> Topics = new Dictionary<string, double>();
        }
    }
}
