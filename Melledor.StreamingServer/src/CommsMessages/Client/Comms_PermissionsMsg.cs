/*
 * Encodes and decodes sixteen permission flags. The flag constructor stores each flag and writes
 * each one as a single byte after the type byte, in the fixed order of its parameters. ReadData
 * reads them back in that same order. The first eleven flags must be present. The last five are
 * optional, so shorter messages still decode, with defaults taken from earlier flags or set to
 * true.
 */
using System.IO;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_PermissionsMsg : Comms_CommsMsg
    {
        public Comms_PermissionsMsg(byte[] data) : base(data) { }
        /// <summary>
        /// The parameter order is the wire order. Reordering arguments or writes changes what each
        /// byte means to the reader.
        /// </summary>
        public Comms_PermissionsMsg(bool ptz,  bool input,  bool profile,  bool fileAccess, 
			                        bool eventAccess , bool fileDelete , bool eventDelete,  bool alarmOutput,  bool audioOutput,  bool userConfiguration, bool admin,  bool recordControl, 
                                    bool localRecord, bool localSnapshot, bool encryptionServices , bool remoteServices) : base(null)
        {
            this.PTZ = ptz;
            Input = input;
            Profile = profile;
            FileAccess = fileAccess;
            EventAccess = eventAccess;
            FileDelete = fileDelete;
            EventDelete = eventDelete;
            AlarmOutput = alarmOutput;
            AudioOutput = audioOutput;
            UserConfiguration = userConfiguration;
            Admin = admin;
            RecordControl = recordControl;
            LocalRecord = localRecord;
            LocalSnapshot = localSnapshot;
            EncryptionServices = encryptionServices;
            RemoteServices = remoteServices;
          

            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)ClientMsgType.PERMISSIONS_MSG);
            // BinaryWriter writes each bool as one byte, 1 for true and 0 for false. The message
            // is 17 bytes including the type byte.
            bw.Write(PTZ);
            bw.Write(Input);
            bw.Write(Profile);
            bw.Write(FileAccess);
            bw.Write(EventAccess);
            bw.Write(FileDelete);
            bw.Write(EventDelete);
            bw.Write(AlarmOutput);
            bw.Write(AudioOutput);
            bw.Write(UserConfiguration);
            bw.Write(Admin);
            bw.Write(RecordControl);
            bw.Write(LocalRecord);
            bw.Write(LocalSnapshot);
            bw.Write(EncryptionServices);
            bw.Write(RemoteServices);
            RawData = mem.ToArray();
        }
      
        public bool PTZ { get; private set; }
        public bool Input { get; private set; }
        public bool Profile { get; private set; }
        public bool FileAccess { get; private set; }
        public bool EventAccess { get; private set; }
        public bool FileDelete { get; private set; }
        public bool EventDelete { get; private set; }
        public bool AlarmOutput { get; private set; }
        public bool AudioOutput { get; private set; }
        public bool UserConfiguration { get; private set; }
        public bool Admin { get; private set; }
        public bool RecordControl { get; private set; }
		public bool LocalRecord { get; private set; } 
		public bool LocalSnapshot { get; private set; }
		public bool EncryptionServices { get; private set; }
		public bool RemoteServices { get; private set; }
      

        protected override void ReadData()
        {
            // Reading starts after the type byte, and the reads must match the constructor's write
            // order exactly.
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            // ReadBoolean treats any non-zero byte as true. Running out of bytes within these
            // first eleven flags throws EndOfStreamException.
            this.PTZ = br.ReadBoolean();
            Input = br.ReadBoolean();
            Profile = br.ReadBoolean();
            FileAccess = br.ReadBoolean();
            EventAccess = br.ReadBoolean();
            FileDelete = br.ReadBoolean();
            EventDelete = br.ReadBoolean();
            AlarmOutput = br.ReadBoolean();
            AudioOutput = br.ReadBoolean();
            UserConfiguration = br.ReadBoolean();
            Admin = br.ReadBoolean();
            // Each remaining flag is read only if a byte is left; otherwise it takes a default.
            // RecordControl copies FileDelete, LocalRecord and LocalSnapshot become true, and
            // EncryptionServices and RemoteServices copy Admin. These defaults rely on FileDelete
            // and Admin already being set above. Example: a 12-byte message with FileDelete false
            // and Admin true gives RecordControl false, LocalRecord and LocalSnapshot true, and
            // both service flags true. A 14-byte message reads RecordControl and LocalRecord from
            // bytes and defaults the other three.
            RecordControl = (br.BaseStream.Position < br.BaseStream.Length) ? br.ReadBoolean() : (FileDelete);
            LocalRecord = (br.BaseStream.Position < br.BaseStream.Length) ? br.ReadBoolean() : true;
            LocalSnapshot = (br.BaseStream.Position < br.BaseStream.Length) ? br.ReadBoolean() : true;
            EncryptionServices = (br.BaseStream.Position < br.BaseStream.Length) ? br.ReadBoolean() : (Admin);
            RemoteServices = (br.BaseStream.Position < br.BaseStream.Length) ? br.ReadBoolean() : (Admin);
          
        }

        public override string ToString()
        {
            // Builds one line with no separators between entries, such as PTZ(True)Input(False)
            // and so on.
            StringBuilder sb = new StringBuilder("Comms_PermissionsMsg: ");
            sb.AppendFormat("PTZ({0})", this.PTZ);
            sb.AppendFormat("Input({0})", Input);
            sb.AppendFormat("Profile({0})", Profile);
            sb.AppendFormat("FileAccess({0})", FileAccess);
            sb.AppendFormat("EventAccess({0})", EventAccess);
            sb.AppendFormat("FileDelete({0})", FileDelete);
            sb.AppendFormat("EventDelete({0})", EventDelete);
            sb.AppendFormat("AlarmOutput({0})", AlarmOutput);
            sb.AppendFormat("AudioOutput({0})", AudioOutput);
            sb.AppendFormat("UserConfiguration({0})", UserConfiguration);
            sb.AppendFormat("Admin({0})", Admin);
            sb.AppendFormat("RecordControl({0})", RecordControl);
            sb.AppendFormat("LocalRecord({0})", LocalRecord);
            sb.AppendFormat("LocalSnapshot({0})", LocalSnapshot);
            sb.AppendFormat("EncryptionServices({0})", EncryptionServices);
            sb.AppendFormat("RemoteServices({0})", RemoteServices);
            return sb.ToString();
        }
    }
}
