/*
 * Builds and parses the encoder's capabilities reply. The full constructor writes the header bytes
 * (254, the Capabilities passthrough type and version 1), then each field in the order ReadData
 * reads them. The shorter constructor passes no auxiliaries, so its message ends after the PTZ
 * mode byte. ReadData starts after the header at RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA and reads
 * the auxiliary block only when bytes remain, so one class reads both forms.
 */
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// The encoder's capabilities. Layout after the 3-byte header: snapshot and signal strength
    /// (one byte each), the PTZ capabilities (int32), the profile count and each profile name
    /// ([int32 length][ASCII]), the selected profile index, the input count and each input (ID byte
    /// and name), the selected input ID, the PTZ translation, its address and its mode, then, when
    /// present, the auxiliary count and each auxiliary (ID byte and name).
    /// </summary>
    internal class Comms_CapabilitiesResPtMsgV1 : Comms_PassthroughMsg
    {
        /// <summary>
        /// The third header byte this class writes.
        /// </summary>
        private const byte MESSAGE_VERSION = 1;

        public Comms_CapabilitiesResPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        public Comms_CapabilitiesResPtMsgV1(bool snapshot, bool signalStrength, int ptz, string[] profileNames, byte selectedProfileIndex,
            Input[] inputs, byte selectedInputId, PtzTranslation ptzTranslation, byte ptzTranslationAddress, byte ptzTranslationMode)
            : this(snapshot, signalStrength, ptz, profileNames, selectedProfileIndex, inputs, selectedInputId, ptzTranslation, ptzTranslationAddress, ptzTranslationMode, null)
        {
        }

        /// <summary>
        /// Null lists are sent as a count of zero; null auxiliaries are left off the message.
        /// </summary>
        public Comms_CapabilitiesResPtMsgV1(bool snapshot, bool signalStrength, int ptz, string[] profileNames, byte selectedProfileIndex,
            Input[] inputs, byte selectedInputId, PtzTranslation ptzTranslation, byte ptzTranslationAddress, byte ptzTranslationMode, Auxiliary[] auxiliaries)
            : base(null)
        {
            Snapshot = snapshot;
            SignalStrength = signalStrength;
            PTZ = ptz;
            // Null lists become empty arrays, so the count bytes below and the Length reads in
            // ToString have an array to work on.
            ProfileNames = profileNames ?? new string[0];
            SelectedProfileIndex = selectedProfileIndex;
            Inputs = inputs ?? new Input[0];
            SelectedInputId = selectedInputId;
            PtzTranslation = ptzTranslation;
            PtzTranslationAddress = ptzTranslationAddress;
            PtzTranslationMode = ptzTranslationMode;
            // Kept null when absent; the writer below tests this to decide whether to add the
            // auxiliary block.
            Auxiliaries = auxiliaries;

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)254);
            w.Write((byte)PassthroughType.Capabilities);
            w.Write(MESSAGE_VERSION);
            w.Write((byte)(snapshot ? 1 : 0));
            w.Write((byte)(signalStrength ? 1 : 0));
            // Written big-endian; ReadData swaps it back with NetworkToHostOrder.
            w.Write(IPAddress.HostToNetworkOrder(ptz));
            // The count is a single byte, which ReadData reads back as the array size before the
            // names.
            w.Write((byte)ProfileNames.Length);
            foreach (string name in ProfileNames)
            {
                WriteString(w, name);
            }
            w.Write(selectedProfileIndex);
            w.Write((byte)Inputs.Length);
            foreach (Input input in Inputs)
            {
                // Each input is its ID byte followed by its name in WriteString form, [int32
                // big-endian length][ASCII].
                w.Write(input.Id);
                WriteString(w, input.Name);
            }
            w.Write(selectedInputId);
            w.Write((byte)ptzTranslation);
            w.Write(ptzTranslationAddress);
            w.Write(ptzTranslationMode);
            // With no auxiliaries nothing is written, not even a zero count, so the data ends
            // right after the mode byte.
            if (auxiliaries != null)
            {
                w.Write((byte)auxiliaries.Length);
                foreach (Auxiliary auxiliary in auxiliaries)
                {
                    w.Write(auxiliary.Id);
                    WriteString(w, auxiliary.Name);
                }
            }
            this.RawData = ms.ToArray();
        }

        public bool Snapshot { get; private set; }
        public bool SignalStrength { get; private set; }
        public int PTZ { get; private set; }
        public string[] ProfileNames { get; private set; }
        public byte SelectedProfileIndex { get; private set; }
        public Input[] Inputs { get; private set; }
        public byte SelectedInputId { get; private set; }
        public PtzTranslation PtzTranslation { get; private set; }
        public byte PtzTranslationAddress { get; private set; }
        public byte PtzTranslationMode { get; private set; }
        public Auxiliary[] Auxiliaries { get; private set; }

        protected override void ReadData()
        {
            // The reader starts past the passthrough header, so its positions count from the first
            // capability byte.
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));
            Snapshot = r.ReadByte() == 1;
            SignalStrength = r.ReadByte() == 1;
            PTZ = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // The one-byte count sizes the array, then each name is read with ReadString; a count
            // of zero gives an empty array.
            ProfileNames = new string[r.ReadByte()];
            for (int i = 0; i < ProfileNames.Length; i++)
            {
                ProfileNames[i] = ReadString(r);
            }
            SelectedProfileIndex = r.ReadByte();
            Inputs = new Input[r.ReadByte()];
            for (int i = 0; i < Inputs.Length; i++)
            {
                // C# evaluates arguments left to right, so the ID byte is read before the name,
                // matching the order the writer uses.
                Inputs[i] = new Input(r.ReadByte(), ReadString(r));
            }
            SelectedInputId = r.ReadByte();
            PtzTranslation = (PtzTranslation)r.ReadByte();
            PtzTranslationAddress = r.ReadByte();
            PtzTranslationMode = r.ReadByte();
            // Bytes left after the mode byte mean the sender included auxiliaries; with none left,
            // Auxiliaries stays null.
            if (r.BaseStream.Position < r.BaseStream.Length)
            {
                Auxiliaries = new Auxiliary[r.ReadByte()];
                for (int i = 0; i < Auxiliaries.Length; i++)
                {
                    Auxiliaries[i] = new Auxiliary(r.ReadByte(), ReadString(r));
                }
            }
        }

        public override string ToString()
        {
            // Auxiliaries is not printed, so this works when that block was absent.
            return string.Format("Comms_CapabilitiesResPtMsgV1: Snapshot={0}, SignalStrength={1}, PTZ={2}, Profiles={3}, Inputs={4}, PtzTranslation={5}",
                Snapshot, SignalStrength, PTZ, ProfileNames.Length, Inputs.Length, PtzTranslation);
        }

        /// <summary>
        /// A video input the player can switch to.
        /// </summary>
        public class Input
        {
            public Input(byte id, string name)
            {
                Id = id;
                Name = name;
            }

            public byte Id { get; private set; }
            public string Name { get; private set; }
        }

        /// <summary>
        /// A PTZ auxiliary output (the Auxiliary PTZ command's argument).
        /// </summary>
        public class Auxiliary
        {
            public Auxiliary(byte id, string name)
            {
                Id = id;
                Name = name;
            }

            public byte Id { get; private set; }
            public string Name { get; private set; }
        }
    }
}
