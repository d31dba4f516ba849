using System.Xml.Serialization;

namespace Melledor.StreamingServer.Licences
{
    /// <summary>
    /// One client licence string from clientlicences.xml.
    /// </summary>
    public class ClientLicence
    {
        [XmlText]
        public string Value { get; set; }
    }
}
