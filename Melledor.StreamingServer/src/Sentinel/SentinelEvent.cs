using System.Runtime.Serialization;
using Melledor.StreamingServer.Private;

namespace Melledor.StreamingServer.Sentinel
{
    /// <summary>
    /// The request of IEventProcessor.SendEvent: the entity and its events.
    /// </summary>
    [DataContract(Namespace = "http://www.monitorsoft.com/2010/schemas")]
    internal class SentinelEvent
    {
        [DataMember]
        public EntityDetails EntityDetails { get; set; }

        [DataMember]
        public Event[] Events { get; set; }
    }

    /// <summary>
    /// The answer of IEventProcessor.SendEvent; ErrorCode says why when Success is false.
    /// </summary>
    [DataContract(Namespace = "http://www.monitorsoft.com/2010/schemas")]
    internal class SentinelEventResponse
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }
    }
}
