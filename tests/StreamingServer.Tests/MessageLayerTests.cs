using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Melledor.StreamingServer;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.AlertServer;
using Melledor.StreamingServer.CommsMessages.Client;
using Melledor.StreamingServer.CommsMessages.Encoder.UDP;
using Melledor.StreamingServer.CommsMessages.PassThrough;
using Melledor.StreamingServer.CommsMessages.PTT;
using Melledor.StreamingServer.CommsMessages.VB20;
using Xunit;
using static StreamingServer.Tests.Wire;
using EncoderPacketData = Melledor.StreamingServer.CommsMessages.Encoder.Comms_PacketDataMsg;

namespace StreamingServer.Tests
{
    public class MessageLayerTests
    {
        static readonly DateTime Start = new DateTime(2026, 12, 1, 8, 30, 0), End = new DateTime(2026, 12, 2, 9, 0, 5);

        // fromEncoder, the bytes a peer sends, the class and fields they give, the same message built from values
        public static IEnumerable<object[]> Messages() => new[]
        {
            new object[] { true, Bytes(7, 2, Int(1000), Int(3), new byte[] { 1, 2, 3 }), typeof(EncoderPacketData),
                "Comms_PacketDataMsg: Id=2, Ts=1000, Len=    3", new EncoderPacketData(2, 1000, new byte[] { 1, 2, 3 }) },
            new object[] { false, Bytes(2, 1, "cam"), typeof(Comms_StreamRequestMsg),
                "Comms_StreamRequestMsg: Source=cam, RequireStartStreaming=True", null },
            new object[] { true, Bytes(50, 1, 2, 1, 2, "cam", 1), typeof(Comms_AlarmOutputStatusVB20MsgV2),
                "Comms_AlarmOutputStatusVB20MsgV2: ID=258, Stream=cam, AlarmOutputStatus=On",
                new Comms_AlarmOutputStatusVB20MsgV2("cam", AlarmOutputStatus.On, 258) },
            new object[] { false, Bytes(50, 31, 1, 0, 7, 7, 234, 12, 1, 8, 30, 0, 7, 234, 12, 2, 9, 0, 5), typeof(Comms_AlarmEventLogReqVB20MsgV1),
                $"Comms_AlarmEventLogReqVB20MsgV1: ID=7, Start={Start}, End={End}", new Comms_AlarmEventLogReqVB20MsgV1(Start, End, 7) },
            new object[] { true, Bytes(254, 3, 1, 1, 0, Int(5), 1, "P1", 0, 1, 1, "In1", 1, 2, 0, 0), typeof(Comms_CapabilitiesResPtMsgV1),
                "Comms_CapabilitiesResPtMsgV1: Snapshot=True, SignalStrength=False, PTZ=5, Profiles=1, Inputs=1, PtzTranslation=PelcoD",
                new Comms_CapabilitiesResPtMsgV1(true, false, 5, new[] { "P1" }, 0, new[] { new Comms_CapabilitiesResPtMsgV1.Input(1, "In1") }, 1, PtzTranslation.PelcoD, 0, 0) },
            new object[] { false, Bytes(254, 4, 1, 1, 5, 0), typeof(Comms_PTZReqPtMsgV1),
                "Comms_PTZReqPtMsgV1: Command=Up, Arg1=5, Arg2=0", new Comms_PTZReqPtMsgV1(new List<byte> { 1, 5, 0 }) },
            new object[] { true, Bytes(18, 2, 4, 0x34, 0x12, 9, 2), typeof(Comms_UdpMissingPacketsMsg),
                "Comms_UdpMissingPacketsMsg: ChannelNo=4, TimestampReceived=4660, SequenceReceived=9, MissingPackets=2", new Comms_UdpMissingPacketsMsg(4, 9, 0x1234, 2) },
            new object[] { true, Bytes(200, 4), typeof(Comms_PTTInitMsg), "Comms_PTTInitMsg: Codec=4", new Comms_PTTInitMsg(4) },
            new object[] { false, Bytes(202, 1), typeof(Comms_PTTRequestMsg), "Comms_PTTRequestMsg: Start=True", new Comms_PTTRequestMsg(true) },
            new object[] { true, Bytes(65, 1, "", "alarm"), typeof(Comms_AlertServerMsg),
                "Comms_AlertServerMsg: Direction=1, Id=, Data=alarm", new Comms_AlertServerMsg(1, "", "alarm") },
        };

        [Theory]
        [MemberData(nameof(Messages))]
        public void BytesGiveTheRightMessageAndValuesGiveTheSameBytes(bool fromEncoder, byte[] bytes, Type type, string fields, object built)
        {
            object msg = fromEncoder ? ServerMsg.EncoderCreate(bytes) : ServerMsg.ClientCreate(bytes);

            Assert.IsType(type, msg);
            Assert.Equal(fields, msg.ToString());
            if (built != null) Assert.Equal(bytes, ((Comms_CommsMsg)built).RawData);
        }

        [Theory]
        [InlineData(false, new byte[] { 99 }, typeof(Comms_CommsMsg))]
        [InlineData(true, new byte[] { 99 }, typeof(Comms_CommsMsg))]
        [InlineData(true, new byte[] { 50, 200, 1, 0, 0 }, typeof(Comms_VB20Msg))]
        [InlineData(true, new byte[] { 254, 200, 1 }, typeof(Comms_PassthroughMsg))]
        public void UnknownTypeCodeGivesTheBaseClass(bool fromEncoder, byte[] bytes, Type type)
        {
            Assert.IsType(type, fromEncoder ? ServerMsg.EncoderCreate(bytes) : ServerMsg.ClientCreate(bytes));
        }

        [Theory]
        [InlineData(true, new byte[0])]
        [InlineData(true, new byte[] { 7, 2, 0 })]
        [InlineData(false, new byte[] { 2, 1 })]
        [InlineData(true, new byte[] { 50, 0, 4, 1, 2, 0, 0 })]
        [InlineData(true, new byte[] { 254, 3, 1, 1 })]
        [InlineData(false, new byte[] { 65, 1, 0, 0 })]
        public void EmptyOrTruncatedBytesGiveNull(bool fromEncoder, byte[] bytes)
        {
            Assert.Null(fromEncoder ? ServerMsg.EncoderCreate(bytes) : ServerMsg.ClientCreate(bytes));
        }
    }
}
