/*
 * Licence states numbered 0 to 3, with Valid as 0 and the default.
 */
using System.Security.Cryptography;

namespace Melledor.StreamingServer.Licences
{
	internal enum LicenceStatus { Valid = 0, Expired, Invalid, Missing }
}
