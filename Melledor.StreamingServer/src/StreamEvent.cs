using System;
using System.ComponentModel;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer.Comms.Common.VB20
{
    /// <summary>
    /// A stream event switching rule: when a user's stream gets an event of EventType whose source,
    /// information and data match the filters, the stream switches to the camera (input) and/or profile given.
    /// The configuration tool keeps the list, BinaryFormatter serialized, in the StreamEvents setting.
    /// </summary>
    [Serializable]
    public class StreamEvent
    {
        public string User { get; set; }
        public TriggeredEventTypes EventType { get; set; }
        public string SourceFilter { get; set; }
        public string InformationFilter { get; set; }
        public string DataFilter { get; set; }
        public bool CameraSwitchEnabled { get; set; }
        public int CameraToSwitchTo { get; set; }
        public bool ProfileSwitchEnabled { get; set; }
        public int ProfileToSwitchTo { get; set; }

        public string EventTypeDescription
        {
            get
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])typeof(TriggeredEventTypes).GetField(EventType.ToString())
                    ?.GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes != null && attributes.Length > 0 ? attributes[0].Description : EventType.ToString();
            }
        }

        public string CameraToSwitchToDescription
        {
            get { return CameraSwitchEnabled ? CameraToSwitchTo.ToString() : string.Empty; }
        }

        public string ProfileToSwitchToDescription
        {
            get { return ProfileSwitchEnabled ? ProfileToSwitchTo.ToString() : string.Empty; }
        }
    }
}
