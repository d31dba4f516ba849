/*
 * Pairs a triggered VB20 event with the time it was stored, so PlayerConnectionManager can prune
 * its history by age and replay events in StoreTime order.
 */
using System;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer
{
    internal class StoredTriggeredEvent
    {
        public StoredTriggeredEvent()
        {

        }

        public StoredTriggeredEvent(DateTime storeTime, Comms_TriggeredEventVB20MsgV1 triggeredEvent)
        {
            StoreTime = storeTime;
            TriggeredEvent = triggeredEvent;
        }

        public DateTime StoreTime { get; set; }
        public Comms_TriggeredEventVB20MsgV1 TriggeredEvent { get; set; }
    }
}
