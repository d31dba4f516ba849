/*
 * Keeps client licence entries in an XML file beside the running assembly, with the path fixed
 * once on first use of the type. Load reads the file or falls back to an empty list, Save
 * overwrites it, and IsValidLicence matches an id against the entries.
 */
namespace Melledor.StreamingServer.Licences
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot("licences")]
    public class ClientLicences
        : SortableBindingList<ClientLicence>
    {
        private static string _filepath;

        static ClientLicences()
        {
            _filepath = GetFilePath();
        }

        internal static ClientLicences Load()
        {
            ClientLicences result = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ClientLicences), string.Empty);
                using (XmlTextReader reader = new XmlTextReader(_filepath))
                {
                    // Prohibiting DTDs and clearing the resolver stops the reader from expanding
                    // DTD content or fetching external entities.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    reader.XmlResolver = null;
                    result = (ClientLicences)serializer.Deserialize(reader);
                }
            }
            catch
            {
                // Any failure, whether a missing or malformed file, yields an empty list instead
                // of an exception, so callers cannot tell these cases apart.
                result = new ClientLicences();
            }
            return result;
        }

        public void Save()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ClientLicences));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the xsi and xsd declarations
            // off the root element.
            ns.Add("", "");
            using (XmlTextWriter writer = new XmlTextWriter(_filepath, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                serializer.Serialize(writer, this, ns);
            }
        }

        public bool IsValidLicence(string licenceId)
        {
            if (!string.IsNullOrEmpty(licenceId))
            {
                // Whitespace is stripped on both sides, so "AB 12" matches a stored "AB12"; a null
                // or empty id is never valid.
                string licenceIdWithoutWhitespace = Regex.Replace(licenceId, @"\s", "");
                foreach (ClientLicence licence in this.Items)
                {
                    if (Regex.Replace(licence.Value, @"\s", "") == licenceIdWithoutWhitespace)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static string GetFilePath()
        {
            return string.Format("{0}{1}clientlicences.xml", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.DirectorySeparatorChar);
        }
    }
}
