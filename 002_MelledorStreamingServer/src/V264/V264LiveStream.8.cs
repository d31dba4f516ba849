using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using Melledor.Common;
using Melledor.StreamingServer.Crypto;
using Melledor.StreamingServer.CommsMessages.VB20;
using StreamingServer.Common.EncoderStatus;
using VB20 = Melledor.StreamingServer.VB20;
using Melledor.StreamingServer.Media;
using Melledor.StreamingServer.MediaControl;
using Melledor.StreamingServer.V256.CommsMessages;
using Melledor.StreamingServer.V264.CommsMessagesV1;
using Melledor.StreamingServer.V264.CommsMessagesV2;
using Melledor.StreamingServer.V264.Udp;
using Melledor.StreamingServer.Comms.WCF;
using Melledor.StreamingServer.CommsMessages.VB20.OlderVersions;
using Melledor.StreamingServer.Udp;
using Melledor.StreamingServer.CommsMessages.VB20.MessenserApp;
using Melledor.StreamingServer.Common.m2a;
using Melledor.StreamingServer.Common.WDMTypes;
using static Melledor.StreamingServer.CommsMessages.VB20.OlderVersions.Comms_VB20_MetaData;
using Melledor.StreamingServer.Common.SmartZoom;
using StreamingServerServiceWCFInterface.WCF.Contracts;
using Melledor.Common.EncryptionSettings;
using Melledor.StreamingServer.Common.H265.Common;
using Melledor.StreamingServer.V264.Controllers;
using StreamingServer_UDP_Handling.Models.Streaming.V256.H264;
using Melledor.StreamingServer.V264.Controllers.LiveStreaming;
using Melledor.StreamingServer.V264.Controllers.EncoderComms;
using Melledor.StreamingServer.V264.Configuration;
using StreamingServer_UDP_Handling.Msg_Handling;
using StreamingServer_UDP_Handling.Udp_Settings;
using Melledor.StreamingServer.V264.Common_and_Statemachine;
using Melledor.StreamingServer.V264.Controllers.Motion_and_AO;
using Melledor.StreamingServer.Diagnostics;

namespace Melledor.StreamingServer.V264
{
    partial class V264LiveStream : Stream
    {
        protected enum StreamTypes
        {
            VideoPlay = 0x00,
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
        /// <summary>
        /// Converts a V3 alarm output status into a V4 message stamped with this stream's Name,
        /// caches it by alarm output id and sends the V4 form. The cached entry and the sent
        /// message are the same object.
        /// </summary>
        void AlarmOutputStatusHandleV3(Comms_AlarmOutputStatusVB20MsgV3 msg)
        {
            ICommsMessage msgToSend = null;
            {
                // The alarm output id is used directly as an index, so an id outside the bounds of
                // _lastAlarmOutputStatusMsgList throws before anything is sent.
                msgToSend = _lastAlarmOutputStatusMsgList[(int)msg.AlarmOutputId] = new Comms_AlarmOutputStatusVB20MsgV4(Name, msg.AlarmOutputStatus, msg.AlarmOutputId, msg.AlarmOutputName, msg.ID);
            }

            Send(msgToSend);
        }

        /// <summary>
        /// A V4 message needs no conversion, so the received object itself is cached and sent
        /// unchanged.
        /// </summary>
        void AlarmOutputStatusHandleV4(Comms_AlarmOutputStatusVB20MsgV4 msg)
        {
            ICommsMessage msgToSend = null;
            {
                // The cache keeps only the latest status per alarm output; a later message for the
                // same id replaces the earlier one.
                msgToSend = _lastAlarmOutputStatusMsgList[(int)msg.AlarmOutputId] = msg;
            }

            Send(msgToSend);
        }
        #endregion
    }
}
