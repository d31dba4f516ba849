/*
 * Sends the server version and licence status. The constructor writes the type byte and Major,
 * Minor and Build as one byte each. A small JSON text follows in ASCII with no length prefix, so
 * it runs to the end of RawData. ServerVersion reads bytes 1 to 3 back, so it recovers only those
 * three parts.
 */
using System;
using System.IO;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_ServerInformationMsg : Comms_CommsMsg
    {
        public Comms_ServerInformationMsg(byte[] data) : base(data) { }
        public Comms_ServerInformationMsg(Version serverVersion, bool licenceExpired, DateTime expireDate) : base(null)
        {
            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)ClientMsgType.SERVER_INFO_MSG);

            bw.Write((byte)serverVersion.Major);
            bw.Write((byte)serverVersion.Minor);
            bw.Write((byte)serverVersion.Build);
            StringBuilder jsonBuilder = new StringBuilder();
            jsonBuilder.AppendLine("{");
            // bool.ToString gives True or False, and lowercasing turns it into the JSON literal
            // true or false.
            jsonBuilder.AppendLine("\"LicenceExpired\" : " + (licenceExpired.ToString().ToLower() )+ ",");
            // ToShortDateString follows the current culture, so the date text differs with machine
            // settings.
            jsonBuilder.AppendLine(string.Format("\"ExpireDate\" : \"{0}\",", expireDate.ToShortDateString()));
            jsonBuilder.AppendLine(string.Format("\"FullVersion\" : \"{0}\"",serverVersion.ToString()));
            jsonBuilder.AppendLine("}");
            bw.Write(Encoding.ASCII.GetBytes(jsonBuilder.ToString()));
            RawData = mem.ToArray();
        }

        public Version ServerVersion
        {
            get
            {
                var major = RawData[1];
                var minor = RawData[2];
                var build = RawData[3];
                return new Version(major,minor,build);
            }
        }
    }
}
