/*
 * Parses and builds passthrough messages that share a three-byte header of message type,
 * passthrough type and version, which every ReadData here skips. The stream-text message carries a
 * length-prefixed ASCII string. The XML message only wraps its buffer. The CCU id message carries
 * a length-prefixed stream name followed by a one-byte CCU id.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
	internal class Comms_StreamTextPtMsgV1 : Comms_PassthroughMsg
	{
		public Comms_StreamTextPtMsgV1(byte[] data)
			: base(data)
		{
		}

		#region Overrides
		public string Text { get; private set; }

		protected override void ReadData()
		{
			var r = new BinaryReader(new MemoryStream(RawData, 3, RawData.Length - 3));
			var msgLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
			// The 32-bit big-endian length is clamped to the bytes left, so a short buffer yields
			// truncated text instead of an exception.
			Text = Encoding.ASCII.GetString(r.ReadBytes((int)Math.Min(msgLen, r.BaseStream.Length - r.BaseStream.Position)));
		}

		public override string ToString()
		{
			// Text is null until ReadData assigns it, hence the null check.
			return String.Format("Comms_StreamTextPtMsgV1: {0}", (Text == null ? "(null)" : Text));
		}
		#endregion
	}

	/// <summary>
	/// Adds no parsing of its own; ToString reports only the type name.
	/// </summary>
	internal class Comms_XmlPtMsgV1 : Comms_PassthroughMsg
	{
		public Comms_XmlPtMsgV1(byte[] data)
			: base(data)
		{
		}

		public override string ToString()
		{
			return "Comms_XmlPtMsgV1";
		}
	}

	internal class Comms_CCUIDPtMsgV1 : Comms_PassthroughMsg, ISupportStreamName
	{
		private const byte MESSAGE_VERSION = 1;

		public Comms_CCUIDPtMsgV1(byte[] data)
			: base(data)
		{
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ccuId">New CCU ID assigned by the RTU the used for the rest of the session</param>
        /// <param name="streamName"></param>
		public Comms_CCUIDPtMsgV1(byte ccuId, string streamName)
			: base(null)
		{
			StreamName = streamName;
			CCUId = ccuId;
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);

			// Header bytes in the order ReadData expects them: message type, passthrough type,
			// then version 1.
			w.Write((byte)CommsMsgType.PASS_THROUGH_V2_MSG);
			w.Write((byte)PassthroughType.CCUID);
			w.Write((byte)MESSAGE_VERSION);

			// A null or empty name is sent as a zero length. For name "AB" and CCU id 7, the
			// buffer is 3 + 4 + 2 + 1 = 10 bytes.
			if (String.IsNullOrEmpty(streamName))
			{
				w.Write(IPAddress.HostToNetworkOrder(0));
			}
			else
			{
				// The prefix is the string's character count, written big-endian.
				w.Write(IPAddress.HostToNetworkOrder(streamName.Length));
				w.Write(Encoding.ASCII.GetBytes(streamName));
			}
			w.Write(ccuId);

			RawData = ms.ToArray();
		}

		public string StreamName { get; private set; }

		public byte CCUId { get; private set; }

		protected override void ReadData()
		{
			var r = new BinaryReader(new MemoryStream(RawData, 3, RawData.Length - 3));

			var streamNamelen = IPAddress.NetworkToHostOrder(r.ReadInt32());
			// A zero or negative length gives String.Empty, so a name sent as null reads back as
			// empty. Longer lengths are clamped to the bytes left.
			StreamName = (streamNamelen > 0 ? Encoding.ASCII.GetString(r.ReadBytes((int)Math.Min(streamNamelen, r.BaseStream.Length - r.BaseStream.Position))) : String.Empty);

			// The CCU id follows the name directly, so a wrong name length shifts this read.
			CCUId = r.ReadByte();
		}

		public override string ToString()
		{
			return String.Format("Comms_CCUIDPtMsgV1: Stream={0}, CCUId={1}", StreamName, CCUId);
		}
	}
}
