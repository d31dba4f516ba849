/*
 * Part of V264LiveStream, holding nested enums and the alarm output status handlers. Each handler
 * stores the latest V4 status for its alarm output in _lastAlarmOutputStatusMsgList and forwards
 * it with Send.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using Melledor.Common;
using Melledor.StreamingServer.CommsMessages.VB20;
using Melledor.StreamingServer.Udp;

namespace Melledor.StreamingServer.V264
{
    partial class V264LiveStream : Stream
    {
        protected enum StreamTypes
        {
            VideoPlay = 0x00,
            /// <summary>
            /// Video is an alias with the same value (0) as VideoPlay.
            /// </summary>
            Video = VideoPlay,
            VideoSI = 0x01,
            Audio = 0x02
        }

        private enum PacketDataMsgFormat
        {
            Unknown = 0x00,
            LSB16Bit = 0x01,
            MSB32Bit = 0x02
        };

        public delegate void delEncryptionStatusChanged(object sender);
        
        protected enum PlayerConnectionResetState { Nothing, Resetting };

        protected enum EncoderResetState { Nothing, Resetting };

        #region UN_SORTED
        void AlarmOutputStatusHandleV3(Comms_AlarmOutputStatusVB20MsgV3 msg)
        {
            ICommsMessage msgToSend = null;
            {
                // A V3 message is turned into V4 by adding this stream's Name and replaces the
                // stored message for the same alarm output id.
                msgToSend = _lastAlarmOutputStatusMsgList[(int)msg.AlarmOutputId] = new Comms_AlarmOutputStatusVB20MsgV4(Name, msg.AlarmOutputStatus, msg.AlarmOutputId, msg.AlarmOutputName, msg.ID);
            }

            Send(msgToSend);
        }

        void AlarmOutputStatusHandleV4(Comms_AlarmOutputStatusVB20MsgV4 msg)
        {
            ICommsMessage msgToSend = null;
            {
                // V4 messages are stored as they arrive, replacing any earlier status for that
                // alarm output.
                msgToSend = _lastAlarmOutputStatusMsgList[(int)msg.AlarmOutputId] = msg;
            }

            Send(msgToSend);
        }
        #endregion
    }
}
