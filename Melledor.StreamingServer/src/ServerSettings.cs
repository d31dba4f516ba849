/*
 * Wraps an XML application configuration file so the server's options can be read and written as
 * typed properties. The constructor loads the file and caches two anchor nodes, the application
 * settings section and the first trace switch `add` element, and every later lookup runs relative
 * to one of them. Each option is a `setting` element matched by its `name` attribute. Getters
 * parse the element's `value` text and fall back to a default, while setters create any missing
 * `setting`/`value` elements first. Edits stay in the in-memory document until `Save` writes it
 * back to the path it was loaded from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// Not thread-safe in any visible way: every property reads or mutates the shared
    /// `_xmlDocument` directly.
    /// </summary>
    class ServerSettings
    {
        /// <summary>
        /// The whole configuration file lives here, so sections this class never touches are
        /// written back unchanged by Save.
        /// </summary>
        private XmlDocument _xmlDocument;
        /// <summary>
        /// Kept so Save overwrites the same file the constructor loaded.
        /// </summary>
        private string _path;

        public ServerSettings(string path)
        {
            _xmlDocument = new XmlDocument();
            _path = path;
            // XmlDocument.Load throws if the file is missing or is not well-formed XML, so a bad
            // path fails here before either node check.
            _xmlDocument.Load(_path);

            // All setting XPath queries are relative to this node, so the constructor refuses a
            // file without it rather than failing later on a null node.
            if ((ServerSettingsNode = _xmlDocument.SelectSingleNode(@"/configuration/applicationSettings/Melledor.StreamingServer.Properties.Settings")) == null)
            {
                throw new ArgumentException("Invalid settings file");
            }

            // SelectSingleNode takes the first `add` under `switches`, so only the first declared
            // switch is read or written by DailyTraceSwitch.
            if ((SystemDiagnositcsNode = _xmlDocument.SelectSingleNode(@"/configuration/system.diagnostics/switches/add")) == null)
            {
                throw new ArgumentException("Invalid settings file");
            }
        }

        private XmlNode ServerSettingsNode { get; set; }

        private XmlNode SystemDiagnositcsNode { get; set; }

        /// <summary>
        /// Backed by the switch element's `value` attribute, not by a `setting` element like the
        /// other properties.
        /// </summary>
        public int DailyTraceSwitch
        {
            get { return GetDiagnosticValue(); }
            set { SetDiagnosticValue(value); }
        }

        private int GetDiagnosticValue()
        {
            // Starts as 2 (TraceLevel.Warning), but if the attribute text does not parse, TryParse
            // overwrites it with 0, so "abc" reads as 0 (Off), not 2.
            int diagnosticValue = (int)System.Diagnostics.TraceLevel.Warning;
            if (SystemDiagnositcsNode != null)
            {
                int.TryParse(SystemDiagnositcsNode.Attributes["value"].Value, out diagnosticValue);
            }
            return diagnosticValue;
        }

        private void SetDiagnosticValue(int value)
        {
            if (SystemDiagnositcsNode != null)
            {
                // Only the in-memory attribute changes; nothing reaches disk until Save.
                SystemDiagnositcsNode.Attributes["value"].Value = value.ToString();
            }
        }

        /// <summary>
        /// Each public property passes its own name through nameof, so renaming a property also
        /// changes the XML setting it maps to.
        /// </summary>
        public bool PlayerLogs
        {
            get { return GetServerSettingValue(nameof(PlayerLogs), false); }
            set { SetServerSettingValue(nameof(PlayerLogs), value); }
        }

        public bool HasLoggingLevelBeenSet
        {
            get { return GetServerSettingValue(nameof(HasLoggingLevelBeenSet), false); }
            set { SetServerSettingValue(nameof(HasLoggingLevelBeenSet), value); }
        }

        public bool LogEncoderTraffic
        {
            get { return GetServerSettingValue(nameof(LogEncoderTraffic), false); }
            set { SetServerSettingValue(nameof(LogEncoderTraffic), value); }
        }

        /// <summary>
        /// A missing or empty setting reads as 0.
        /// </summary>
        public int ActivityLogDays
        {
            get { return GetServerSettingValue(nameof(ActivityLogDays), 0); }
            set { SetServerSettingValue(nameof(ActivityLogDays), value); }
        }

        /// <summary>
        /// Writes the whole document with indentation, replacing the file at the constructor's
        /// path.
        /// </summary>
        public void Save()
        {
            var xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true,
            };

            using (var xmlWriter = XmlWriter.Create(_path, xmlWriterSettings))
            {
                _xmlDocument.Save(xmlWriter);
            }
        }

        /// <summary>
        /// A missing element or empty text returns the default; "true" or "FALSE" parse regardless
        /// of case.
        /// </summary>
        private bool GetServerSettingValue(string settingName, bool defaultValue)
        {
            bool settingValue = defaultValue;
            var topSettingsElement = GetServerSettingValueNode(settingName);

            if (topSettingsElement != null && !string.IsNullOrEmpty(topSettingsElement.InnerText))
            {
                // On parse failure TryParse sets the result to false, so "yes" reads as false even
                // when the default passed in is true.
                bool.TryParse(topSettingsElement.InnerText, out settingValue);
            }

            return settingValue;
        }

        private SocketType GetServerSettingValue(string settingName, SocketType defaultValue)
        {
            SocketType settingValue = defaultValue;
            var topSettingsElement = GetServerSettingValueNode(settingName);

            // Enum.IsDefined with a string matches only an exact, case-sensitive member name, so
            // numeric text or different casing falls back to the default instead of reaching
            // Enum.Parse.
            if (topSettingsElement != null && !string.IsNullOrEmpty(topSettingsElement.InnerText) && Enum.IsDefined(typeof(SocketType), topSettingsElement.InnerText))
            {
                settingValue = (SocketType)Enum.Parse(typeof(SocketType), topSettingsElement.InnerText);
            }

            return settingValue;
        }

        private int GetServerSettingValue(string settingName, int defaultValue)
        {
            int settingValue = defaultValue;
            var topSettingsElement = GetServerSettingValueNode(settingName);

            if (topSettingsElement != null && !string.IsNullOrEmpty(topSettingsElement.InnerText))
            {
                // On failure TryParse writes 0 into settingValue, so "abc" yields 0 rather than
                // the default passed in.
                int.TryParse(topSettingsElement.InnerText, out settingValue);
            }

            return settingValue;
        }

        /// <summary>
        /// Text such as "-1" fails uint parsing and yields 0, not the default.
        /// </summary>
        private uint GetServerSettingValue(string settingName, uint defaultValue)
        {
            uint settingValue = defaultValue;
            var topSettingsElement = GetServerSettingValueNode(settingName);

            if (topSettingsElement != null && !string.IsNullOrEmpty(topSettingsElement.InnerText))
            {
                uint.TryParse(topSettingsElement.InnerText, out settingValue);
            }

            return settingValue;
        }

        /// <summary>
        /// Returns the text of each `string` child in document order; with no matching nodes it
        /// returns an empty array, never null.
        /// </summary>
        private string[] GetServerSettingArrayValues(string settingName)
        {
            var stringValues = new List<string>();
            var stringValueNodes = GetServerSettingArrayValueNodes(settingName);

            foreach (XmlNode stringValueNode in stringValueNodes)
            {
                stringValues.Add(stringValueNode.InnerText);
            }

            return stringValues.ToArray();
        }

        private XmlNodeList GetServerSettingArrayValueNodes(string settingName)
        {
            // Matches the layout CreateServerSettingArrayNode builds:
            // setting/value/ArrayOfString/string.
            return ServerSettingsNode.SelectNodes($@"setting[@name='{settingName}']/value/ArrayOfString/string");
        }

        /// <summary>
        /// Replaces the whole list: old `string` children are removed before the new ones are
        /// appended.
        /// </summary>
        private void SetServerSettingArrayValues(string settingName, string[] values)
        {
            var topSettingsElement = CreateServerSettingArrayNode(settingName);

            // SelectNodes returns a lazily evaluated list, so it is copied first to keep removing
            // children while iterating from skipping entries.
            foreach (XmlNode stringValueNode in topSettingsElement.SelectNodes("string").Cast<XmlNode>().ToList())
            {
                topSettingsElement.RemoveChild(stringValueNode);
            }

            // Values are appended in array order, so GetServerSettingArrayValues returns them in
            // the same order; an empty array leaves an empty ArrayOfString.
            foreach (string value in values)
            {
                var stringValueNode = _xmlDocument.CreateElement("string");
                stringValueNode.InnerText = value;
                topSettingsElement.AppendChild(stringValueNode);
            }
        }

        /// <summary>
        /// Unlike the typed getters, an existing but empty `value` element returns "" here; the
        /// default is returned only when the element is absent.
        /// </summary>
        private string GetServerSettingValue(string settingName, string defaultValue)
        {
            string settingValue = defaultValue;
            var topSettingsElement = GetServerSettingValueNode(settingName);

            if (topSettingsElement != null)
            {
                settingValue = topSettingsElement.InnerText;
            }

            return settingValue;
        }

        private XmlNode GetServerSettingValueNode(string settingName)
        {
            // Takes the first `setting` with this name, so duplicate entries after it are ignored.
            return ServerSettingsNode.SelectSingleNode($@"setting[@name='{settingName}']/value");
        }

        private void SetServerSettingValue(string settingName, bool value)
        {
            // Writes "True"/"False", which bool.TryParse reads back regardless of case, so values
            // round-trip.
            SetServerSettingValue(settingName, value ? "True" : "False");
        }

        private void SetServerSettingValue(string settingName, SocketType value)
        {
            SetServerSettingValue(settingName, value.ToString());
        }

        private void SetServerSettingValue(string settingName, int value)
        {
            SetServerSettingValue(settingName, value.ToString());
        }

        private void SetServerSettingValue(string settingName, uint value)
        {
            SetServerSettingValue(settingName, value.ToString());
        }

        /// <summary>
        /// Every typed setter funnels into this one, so the `setting` and `value` elements are
        /// created on first write whatever the type.
        /// </summary>
        private void SetServerSettingValue(string settingName, string value)
        {
            var topSettingsElement = CreateServerSettingValueNode(settingName);
            if (!string.IsNullOrEmpty(value))
            {
                topSettingsElement.InnerText = value;
            }
            else
            {
                // RemoveAll clears the element's children and attributes, leaving an empty `value`
                // that the typed getters read as their default.
                topSettingsElement.RemoveAll();
            }
        }

        /// <summary>
        /// Builds the setting with serializeAs "Xml" because the array is stored as a nested XML
        /// element rather than as text.
        /// </summary>
        private XmlNode CreateServerSettingArrayNode(string settingName)
        {
            var topSettingsElement = CreateServerSettingNode(settingName, "Xml");
            var valueNode = topSettingsElement.SelectSingleNode("value");
            if (valueNode == null)
            {
                valueNode = _xmlDocument.CreateElement("value");
                valueNode = topSettingsElement.AppendChild(valueNode);
            }

            var arrayOfStringNode = valueNode.SelectSingleNode("ArrayOfString");
            if (arrayOfStringNode == null)
            {
                arrayOfStringNode = _xmlDocument.CreateElement("ArrayOfString");
                // These namespace declarations make the created ArrayOfString match the layout
                // XmlSerializer writes for a string array.
                var xsiSchemaInstanceAttribute = _xmlDocument.CreateAttribute("xmlns:xsi");
                xsiSchemaInstanceAttribute.InnerText = @"http://www.w3.org/2001/XMLSchema-instance";
                arrayOfStringNode.Attributes.Append(xsiSchemaInstanceAttribute);
                var xsdSchemaInstanceAttribute = _xmlDocument.CreateAttribute("xmlns:xsd");
                xsdSchemaInstanceAttribute.InnerText = @"http://www.w3.org/2001/XMLSchema";
                arrayOfStringNode.Attributes.Append(xsdSchemaInstanceAttribute);
                arrayOfStringNode = valueNode.AppendChild(arrayOfStringNode);
            }

            return arrayOfStringNode;
        }

        private XmlNode CreateServerSettingValueNode(string settingName)
        {
            return CreateServerSettingValueNode(settingName, "String");
        }

        /// <summary>
        /// serializeAsValue only applies when the `setting` element is newly created; an existing
        /// element keeps its own attribute.
        /// </summary>
        private XmlNode CreateServerSettingValueNode(string settingName, string serializeAsValue)
        {
            var topSettingsElement = CreateServerSettingNode(settingName, serializeAsValue);
            var valueNode = topSettingsElement.SelectSingleNode("value");
            if (valueNode == null)
            {
                valueNode = _xmlDocument.CreateElement("value");
                valueNode = topSettingsElement.AppendChild(valueNode);
            }

            return valueNode;
        }

        private XmlNode CreateServerSettingNode(string settingName)
        {
            return CreateServerSettingNode(settingName, "String");
        }

        /// <summary>
        /// Finds the named `setting` element or appends a new one carrying `name` and
        /// `serializeAs`, so callers always get a node back.
        /// </summary>
        private XmlNode CreateServerSettingNode(string settingName, string serializeAsValue)
        {
            var topSettingsElement = ServerSettingsNode.SelectSingleNode($@"setting[@name='{settingName}']");
            if (topSettingsElement == null)
            {
                topSettingsElement = _xmlDocument.CreateElement("setting");
                var nameAttribute = _xmlDocument.CreateAttribute("name");
                nameAttribute.InnerText = settingName;
                topSettingsElement.Attributes.Append(nameAttribute);

                var serializeAsAttribute = _xmlDocument.CreateAttribute("serializeAs");
                serializeAsAttribute.InnerText = serializeAsValue;
                topSettingsElement.Attributes.Append(serializeAsAttribute);

                // AppendChild returns the node it added, which becomes the last child of the
                // settings section.
                topSettingsElement = ServerSettingsNode.AppendChild(topSettingsElement);
            }

            return topSettingsElement;
        }
    }
}
