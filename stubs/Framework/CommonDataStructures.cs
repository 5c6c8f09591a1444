// Stand-in for the maker's Framework library: the common data structures for streams and
// real-time values.

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// Names one stream: a topic of a device.
    /// </summary>
    [DataContract]
    public class StreamIdentifier
    {
        public StreamIdentifier(string deviceSignature, string topicSignature)
        {
            DeviceSignature = deviceSignature;
            TopicSignature = topicSignature;
        }

        [DataMember]
        public string DeviceSignature { get; set; }

        [DataMember]
        public string TopicSignature { get; set; }
    }

    /// <summary>
    /// The real-time values of a request.
    /// </summary>
    [CollectionDataContract(ItemName = "RealTimeValue")]
    public class RealTimeData : List<RealTimeValue>
    {
    }

    /// <summary>
    /// One value of one stream at one time.
    /// </summary>
    [DataContract]
    public class RealTimeValue
    {
        [DataMember]
        public string DeviceSignature { get; set; }

        [DataMember]
        public string TopicSignature { get; set; }

        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public Timestamp Timestamp { get; set; }

        [DataMember]
        public DataQuality DataQuality { get; set; }

        [DataMember]
        public DataErrorCode DataErrorCode { get; set; }
    }

    /// <summary>
    /// A point in time (UTC).
    /// </summary>
    [DataContract]
    public class Timestamp : IComparable<Timestamp>
    {
        [DataMember]
        public DateTime UtcTime { get; set; }

        public int CompareTo(Timestamp other)
        {
            return other == null ? 1 : UtcTime.CompareTo(other.UtcTime);
        }
    }

    /// <summary>
    /// How far a value can be trusted.
    /// </summary>
    public enum DataQuality
    {
        Good,
        Bad
    }

    /// <summary>
    /// Why a value could not be read.
    /// </summary>
    public enum DataErrorCode
    {
        None
    }
}
