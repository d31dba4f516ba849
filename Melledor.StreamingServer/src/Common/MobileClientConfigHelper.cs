namespace Melledor.StreamingServer.Common
{
    /// <summary>
    /// Builds the mobile client configuration a user gets when none is stored for it.
    /// </summary>
    internal class MobileClientConfigHelper
    {
        /// <summary>
        /// The default configuration: the &lt;vars&gt; document the clients read, with no values set.
        /// </summary>
        public string GenerateConfigXml()
        {
            return "<vars></vars>";
        }
    }
}
