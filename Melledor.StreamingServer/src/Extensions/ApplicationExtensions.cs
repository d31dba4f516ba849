/*
 * Extension methods on SslStream; the single-argument form forwards to the overload with a null
 * identifier.
 */
using System.Net.Security;

namespace Melledor.StreamingServer.Extensions
{
    static class ApplicationExtensions
    {
        public static void DisplayProperties(this SslStream stream)
        {
            stream.DisplayProperties(null);
        }

        public static void DisplayProperties(this SslStream stream, string identifier)
        {
        }
    }
}
