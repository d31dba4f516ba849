/*
 * Parses a user id, a stream name and an optional flag from the payload after the type byte. Each
 * string is a big-endian four-byte length followed by ASCII bytes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_SetDynamicStreamMsg : Comms_CommsMsg
    {
        public Comms_SetDynamicStreamMsg(byte[] data) : base(data) { }
        public string UserId { get; private set; }

        public string StreamName { get; private set; }

        public bool UserIdIsName { get; private set; }

		protected override void ReadData()
		{
			var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
			var br = new BinaryReader(mem);

			int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
			// A length of zero or less reads no text and leaves the property null; ToString shows
			// a null value as empty.
			if (len > 0)
			{
				UserId = Encoding.ASCII.GetString(br.ReadBytes(len));
			}

			len = IPAddress.NetworkToHostOrder(br.ReadInt32());
			if (len > 0)
			{
				StreamName = Encoding.ASCII.GetString(br.ReadBytes(len));
			}

			// The flag is optional and stays false when no byte remains.
			if (br.BaseStream.Position < br.BaseStream.Length)
			{
				UserIdIsName = br.ReadBoolean();
			}
		}

        public override string ToString()
        {
            return string.Format("Comms_SetDynamicStreamMsg: UserId={0} StreamName={1} UserIdIsName={2}", (String.IsNullOrEmpty(UserId) ? string.Empty : UserId),
                (String.IsNullOrEmpty(StreamName) ? string.Empty : StreamName), UserIdIsName);
        }
    }
}
