using System.Runtime.Serialization;					// For DataMember att, DataMemberAttribute

namespace Melledor.StreamingServer
{
	/// <summary>
	/// Members carry explicit numbers, so new types can be inserted without renumbering; AutoAdd
	/// sits apart at 20, leaving 5 to 19 unused.
	/// </summary>
	internal enum EncoderLicenceType
    {
		Unrestricted=0,
		VB1X = 1,
		VB2X = 2,
		VB3X = 3,
		VB1XBodycam = 4,
        AutoAdd = 20,
        /// <summary> Accepts an encoder of any licence type. </summary>
        Unknown = 21
    }

    /// <summary>
    /// Indicates how a socket should be configured
    /// </summary>
    public enum SocketType
    {
        /// <summary> Normal sockets only </summary>
        Standard = 0,
        /// <summary> SSL secure sockets only</summary>
        SSL,
        /// <summary> Both normal and secure sockets.</summary>
        Both
    }

    /// <summary>
    /// All instances are either a Master standalone Streaming Service.
    /// </summary>
    public enum ServerMode
    {
        /// <summary>
        /// Server in an undetermined state
        /// </summary>
        None = 0,
        /// <summary>
        /// Server is a standalone or master.
        /// </summary>
        Master,
        /// <summary>
        /// Server is a replication slave
        /// </summary>
        Slave
    }
}
