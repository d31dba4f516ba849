using System.IO;

namespace Melledor.StreamingServer.CommsMessages.AlertServer
{
    /// <summary>
    /// A message to or from the Alert Server: [65][direction][int32 length][ASCII id]
    /// [int32 length][ASCII data]. The id names the player connection (its GUID) an answer goes
    /// to, or the stream an encoder's message came from.
    /// </summary>
    internal class Comms_AlertServerMsg : Comms_CommsMsg
    {
        public Comms_AlertServerMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_AlertServerMsg(byte direction, string id, string data)
            : base(null)
        {
            Direction = direction;
            Id = id;
            Data = data;

            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)CommsMsgType.ALERT_SERVER_MSG);
            bw.Write(direction);
            WriteString(bw, id);
            WriteString(bw, data);
            RawData = mem.ToArray();
        }

        public byte Direction { get; private set; }
        public string Id { get; private set; }
        public string Data { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));
            Direction = br.ReadByte();
            Id = ReadString(br);
            Data = ReadString(br);
        }

        public override string ToString()
        {
            return string.Format("Comms_AlertServerMsg: Direction={0}, Id={1}, Data={2}", Direction, Id, Data);
        }
    }
}
