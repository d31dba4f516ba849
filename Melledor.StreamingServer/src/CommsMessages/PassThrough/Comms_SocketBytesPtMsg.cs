/*
 * Builds or wraps passthrough messages that carry raw socket bytes after a three-byte header of
 * message type, socket-bytes passthrough type and version. Versions 1 and 2 are written the same
 * way and differ in the version byte and in how ToString splits the payload for logging. Nothing
 * is parsed on receipt; SocketBytes copies the payload out of the buffer when read.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
	#region socket bytes PT message V1 (ccuid & ccumyid)

	internal class Comms_SocketBytesPtMsgV1 : Comms_PassthroughMsg
	{
		private const byte MESSAGE_VERSION = 1;

		public Comms_SocketBytesPtMsgV1(byte[] data)
			: base(data)
		{
		}

		public Comms_SocketBytesPtMsgV1(List<byte> bytes)
			: base(null)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);

			w.Write((byte)CommsMsgType.PASS_THROUGH_V2_MSG);
			w.Write((byte)PassthroughType.SocketBytes);
			// MESSAGE_VERSION is a byte constant, so this writes exactly one byte.
			w.Write(MESSAGE_VERSION);

			// The payload follows with no length prefix, so its size is whatever follows the
			// header; an empty list gives a three-byte message.
			w.Write(bytes.ToArray());

			RawData = ms.ToArray();
		}

		public byte[] SocketBytes
		{
			get
			{
				// Returns a new copy on each access, so changing the returned array leaves RawData
				// as it was.
				byte[] socketBytes = new byte[RawData.Length - 3];
				Array.Copy(RawData, 3, socketBytes, 0, socketBytes.Length);
				return socketBytes;
			}
		}

		public override string ToString()
		{
			// With at least ten bytes, the payload is shown as service number, command, target and
			// my id; shorter payloads show only their length.
			if (SocketBytes != null && SocketBytes.Length >= 10)
			{
				byte serviceNumber = SocketBytes[0];
				byte commandNumber = SocketBytes[1];
				// Target and my id are big-endian 32-bit values at payload offsets 2 and 6, so
				// bytes 2 to 9 must exist, which the ten-byte check ensures.
				int ccuId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(SocketBytes, 2));
				int myId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(SocketBytes, 6));

				return String.Format("Comms_SocketBytesPtMsgV1: servicenumber={0} cmd={1} target={2} myid={3} Bytes={4}", serviceNumber, commandNumber, ccuId, myId, (SocketBytes == null ? 0 : SocketBytes.Length));
			}

			return String.Format("Comms_SocketBytesPtMsgV1: Bytes={0}", (SocketBytes == null ? 0 : SocketBytes.Length));
		}
	}

	#endregion

	#region socket bytes PT message V2 (ccusessionid & streamname)

	internal class Comms_SocketBytesPtMsgV2 : Comms_PassthroughMsg
	{
		private const byte MESSAGE_VERSION = 2;

		public Comms_SocketBytesPtMsgV2(byte[] data)
			: base(data)
		{
		}

		public Comms_SocketBytesPtMsgV2(List<byte> bytes)
			: base(null)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);

			w.Write((byte)CommsMsgType.PASS_THROUGH_V2_MSG);
			w.Write((byte)PassthroughType.SocketBytes);
			w.Write(MESSAGE_VERSION);

			w.Write(bytes.ToArray());

			RawData = ms.ToArray();
		}

		public byte[] SocketBytes
		{
			get
			{
				byte[] socketBytes = new byte[RawData.Length - 3];
				Array.Copy(RawData, 3, socketBytes, 0, socketBytes.Length);
				return socketBytes;
			}
		}

		public override string ToString()
		{
			// Needs 13 bytes: a 32-bit value at 0, the command byte at 4, and 32-bit values at 5
			// and 9.
			if (SocketBytes != null && SocketBytes.Length >= 13)
			{
                int ccuSessionId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(SocketBytes, 0));
                byte commandNumber = SocketBytes[4];
                int ccuId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(SocketBytes, 5));
				int myId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(SocketBytes, 9));

                // The first 32-bit value, ccuSessionId, is printed under the servicenumber label.
                return String.Format("Comms_SocketBytesPtMsgV2: servicenumber={0} cmd={1} target={2} myid={3} Bytes={4}", ccuSessionId, commandNumber, ccuId, myId, (SocketBytes == null ? 0 : SocketBytes.Length));
			}

			return String.Format("Comms_SocketBytesPtMsgV2: Bytes={0}", (SocketBytes == null ? 0 : SocketBytes.Length));
		}
	}

	#endregion
}
