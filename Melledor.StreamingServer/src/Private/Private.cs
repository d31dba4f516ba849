/*
 * These data contract types are serialized by DataContractSerializer, all under one XML namespace
 * that the receiving schema must share. Event is the root type: it nests an AlarmSystem holding a
 * Zone and a CCTV, and an array of Location entries. EntityDetails stands on its own with a single
 * identifier.
 */
using System;
using System.Runtime.Serialization;
using Melledor.StreamingServer.Sentinel;

namespace Melledor.StreamingServer.Private
{
    /// <summary>
    /// Data contracts of the Sentinel event processor's service reference (schema namespace
    /// http://www.monitorsoft.com/2010/schemas), as SentinelManager fills them.
    /// </summary>
    [DataContract(Namespace = "http://www.monitorsoft.com/2010/schemas")]
    internal class EntityDetails
    {
        [DataMember]
        public string EntityID { get; set; }
    }

    /// <summary>
    /// Members carry no Order, so they serialize alphabetically: ActivationTime,
    /// AdditionalInformation, AlarmSystem, CommsChannel, EventSource, EventType, Locations.
    /// </summary>
    [DataContract(Namespace = "http://www.monitorsoft.com/2010/schemas")]
    internal class Event
    {
        [DataMember]
        public DateTime ActivationTime { get; set; }

        /// <summary>
        /// Nullable, so an unset channel is written as a nil element rather than a default enum
        /// value.
        /// </summary>
        [DataMember]
        public CommsTypeEnum? CommsChannel { get; set; }

        [DataMember]
        public string EventSource { get; set; }

        [DataMember]
        public string EventType { get; set; }

        [DataMember]
        public AlarmSystem AlarmSystem { get; set; }

        [DataMember]
        public string AdditionalInformation { get; set; }

        /// <summary>
        /// A null array is written as nil, and an empty array as an empty element.
        /// </summary>
        [DataMember]
        public Location[] Locations { get; set; }
    }

    /// <summary>
    /// Zone and CCTV serialize as nested elements. Either one left null is written as nil.
    /// </summary>
    [DataContract(Namespace = "http://www.monitorsoft.com/2010/schemas")]
    internal class AlarmSystem
    {
        [DataMember]
        public Zone Zone { get; set; }

        [DataMember]
        public CCTV CCTV { get; set; }
    }

    [DataContract(Namespace = "http://www.monitorsoft.com/2010/schemas")]
    internal class Zone
    {
        [DataMember]
        public int ZoneID { get; set; }
    }

    [DataContract(Namespace = "http://www.monitorsoft.com/2010/schemas")]
    internal class CCTV
    {
        [DataMember]
        public int CameraID { get; set; }
    }

    [DataContract(Namespace = "http://www.monitorsoft.com/2010/schemas")]
    internal class Location
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public bool IsCurrent { get; set; }

        [DataMember]
        public DateTime LocationTime { get; set; }

        /// <summary>
        /// Speed is text while Direction is an int. Both are sent exactly as set.
        /// </summary>
        [DataMember]
        public string Speed { get; set; }

        [DataMember]
        public int Direction { get; set; }
    }
}
