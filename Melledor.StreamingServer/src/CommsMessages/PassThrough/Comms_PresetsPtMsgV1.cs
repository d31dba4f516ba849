using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Presets pass through message. Carries a preset action, a preset number and optional text data.
    /// </summary>
    internal class Comms_PresetsPtMsgV1 : Comms_PassthroughMsg
    {

        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_PresetsPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }
        public byte Action { get; private set; }
        public byte Number { get; private set; }
        public String Data { get; private set; }

        protected override void ReadData()
        {
            // The literal 3 here is the header size, the same as
            // RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA.
            BinaryReader reader = new BinaryReader(new MemoryStream(base.RawData, 3, base.RawData.Length - 3));
            Action = reader.ReadByte();
            Number = reader.ReadByte();
            // Everything after the action and number bytes is collected as optional text. No data
            // gives an empty string.
            List<byte> extrastuff = new List<byte>();
            try
            {
                // The loop ends only when ReadByte throws at the end of the stream; the empty
                // catch turns that into a normal exit.
                while (true)
                {
                    byte b = reader.ReadByte();
                    extrastuff.Add(b);
                }
            }
            catch
            {
            }
            Data = Encoding.ASCII.GetString(extrastuff.ToArray());
        }

        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("Comms_PresetsPtMsgV1 Action:{0} Number:{1} Data:{2}", this.Action.ToString(), Number.ToString(), Data);
        }
        #endregion
    }
}
