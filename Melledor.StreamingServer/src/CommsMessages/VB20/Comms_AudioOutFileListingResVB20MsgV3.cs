namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Listing reply with the plain listing up to the end of the data, and no stream name.
    /// </summary>
    internal class Comms_AudioOutFileListingResVB20MsgV3 : Comms_VB20Msg
    {
        public Comms_AudioOutFileListingResVB20MsgV3(byte[] data)
            : base(data)
        {
        }

        public byte[] ListingBytes { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            ListingBytes = reader.ReadBytes((int)reader.BaseStream.Length);
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioOutFileListingResVB20MsgV3: ID={0}, Length={1}", ID, ListingBytes.Length);
        }
    }
}
