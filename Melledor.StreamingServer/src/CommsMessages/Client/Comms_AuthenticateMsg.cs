/*
 * Parses a login request from the bytes after the type byte. User and password come first, then up
 * to three optional strings. Each string is a big-endian four-byte length followed by ASCII bytes.
 * ToString masks a non-empty password.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_AuthenticateMsg : Comms_CommsMsg
    {
        public Comms_AuthenticateMsg(byte[] data) : base(data) { }

        public string User { get; private set; }
        public string Pass { get; private set; }
		public string Licence { get; private set; }
        public string DateString { get; private set; }
        public string Nonce { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
            this.User = Encoding.ASCII.GetString(br.ReadBytes(len));
            len = IPAddress.NetworkToHostOrder(br.ReadInt32());
            Pass = Encoding.ASCII.GetString(br.ReadBytes(len));	            
			// An optional field is read only when more than four bytes remain: a length prefix
			// plus at least one byte. A zero-length field at the end is therefore left unread and
			// stays null. The fields must arrive in the order Licence, DateString, Nonce.
			if (br.BaseStream.Position < br.BaseStream.Length - 4) {
				len = IPAddress.NetworkToHostOrder(br.ReadInt32());
				Licence = Encoding.ASCII.GetString(br.ReadBytes(len));
			}

            if (br.BaseStream.Position < br.BaseStream.Length - 4) {
                len = IPAddress.NetworkToHostOrder(br.ReadInt32());
                DateString = Encoding.ASCII.GetString(br.ReadBytes(len));
            }
            
            if (br.BaseStream.Position < br.BaseStream.Length - 4) {
                len = IPAddress.NetworkToHostOrder(br.ReadInt32());
                Nonce = Encoding.ASCII.GetString(br.ReadBytes(len));
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_AuthenticateMsg: User={0}, Pass={1}, Licence={2}, DateString={3}, Nonce={4}", User, string.IsNullOrEmpty(Pass) ? Pass : "****", Licence, DateString, Nonce);
        }
    }
}
