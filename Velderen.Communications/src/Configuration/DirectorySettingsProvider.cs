/*
 * Puts application-scoped settings read from the directory on top of the values the base
 * local-file provider loads. GetPropertyValues first reads the base values and builds a section
 * name from the group name and settings key. It then collects stored settings from every
 * configuration node the directory returns for that section and builds a value for each requested
 * property. Directory values win, base values fill the remaining names, and the merged set is
 * written back locally through the base provider. Serialize goes the other way and emits the same
 * setting/value XML shape that GetSettingElements parses. XmlEscaper converts text to and from
 * escaped XML for settings serialized as strings.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using Velderen.Common.Logging;
using Velderen.Communications.Directory;

namespace Velderen.Communications.Configuration
{
    /// <summary>
    /// A setting that has been persisted to storage
    /// </summary>
    public struct StoredSetting
    {
        public SettingsSerializeAs SerializeAs;
        /// <summary>
        /// The whole value element as it was parsed; GetPropertyValues uses its InnerXml.
        /// </summary>
        public XmlNode Value;

        /// <summary>
        /// Creates a new stored setting
        /// </summary>
        /// <param name="serializeAs">Serialization method</param>
        /// <param name="value">Serialized value of the setting</param>
        public StoredSetting(SettingsSerializeAs serializeAs, XmlNode value)
        {
            SerializeAs = serializeAs;
            Value = value;
        }
    }

    /// <summary>
    /// Escapes and unescapes text through one scratch element that every call reuses: setting
    /// InnerText and reading InnerXml turns "a&lt;b" into "a&amp;lt;b", and Unescape reverses this.
    /// Null or empty input comes back unchanged.
    /// </summary>
    class XmlEscaper
    {
        XmlElement temp;
        XmlDocument doc = new XmlDocument();

        internal XmlEscaper()
        {
            temp = doc.CreateElement("temp");
        }

        internal string Escape(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString)) { return xmlString; }
            temp.InnerText = xmlString;
            return temp.InnerXml;
        }

        internal string Unescape(string escapedString)
        {
            if (string.IsNullOrEmpty(escapedString)) { return escapedString; }
            // The input is parsed as XML, so a string that is not a well-formed fragment makes the
            // setter throw an XmlException.
            temp.InnerXml = escapedString;
            return temp.InnerText;
        }
    }

    /// <summary>
    /// A Settings Provider that reads application settings from the directory
    /// </summary>
    public class DirectorySettingsProvider : LocalFileSettingsProvider
    {
        /// <summary>
        /// Created on first use through the Escaper property.
        /// </summary>
        private XmlEscaper _escaper = null;
        /// <summary>
        /// Owns the nodes that GetSettingElements reads out with ReadNode.
        /// </summary>
        private XmlDocument doc = new XmlDocument();

        public override void Initialize(string name, NameValueCollection config)
        {
            // Only null gets the default name; an empty string goes to the base provider
            // unchanged.
            if (name == null) name = "WebSettingsProvider";
            base.Initialize(name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties)
        {
            // Read first, so these values can fill in, in MergeSettings, whatever the directory
            // does not supply.
            SettingsPropertyValueCollection coll = base.GetPropertyValues(context, properties);
            SettingsPropertyValueCollection localSettings = new SettingsPropertyValueCollection();
            string sect = GetSectionName(context);
            // Returns an empty dictionary if the directory read fails, so the base values are then
            // used throughout.
            IDictionary settings = ReadSettingsFromDirectory(sect, false);
            // ReadConnectionStrings returns null, so connStrings is null and no connection-string
            // property gets a value here.
            ConnectionStringSettingsCollection connStrings = ReadConnectionStrings();
            foreach (SettingsProperty setting in properties)
            {
                string key = setting.Name;
                SettingsPropertyValue val = new SettingsPropertyValue(setting);
                SpecialSettingAttribute special = setting.Attributes[typeof(SpecialSettingAttribute)] as SpecialSettingAttribute;

                // Note: Connection strings are in a separate section, and they always count as application scoped.  
                if (special != null && special.SpecialSetting == SpecialSetting.ConnectionString)
                {
                    // Connection strings are keyed by section and property name; for example,
                    // section "AppSettings" and property "Db" give "AppSettings.Db".
                    string connKey = sect + "." + key;

                    if (connStrings != null && connStrings[connKey] != null)
                    {
                        val.PropertyValue = connStrings[connKey].ConnectionString;
                        val.IsDirty = false;
                        localSettings.Add(val);
                    }
                    continue;
                }

                bool isUserSetting = IsUserSetting(setting);

                if (isUserSetting)
                {
                    // A single user-scoped property makes the whole call throw. IsUserSetting also
                    // throws when a property has both scope attributes or neither.
                    throw new ConfigurationErrorsException("UserSettingsNotSupported");
                }
                else
                {
                    // Properties the directory does not hold are left out here, and MergeSettings
                    // fills them from the base values.
                    if (settings.Contains(key))
                    {
                        StoredSetting setObj = (StoredSetting)settings[key];
                        string inner = setObj.Value.InnerXml;

                        // String values were escaped when they were stored (see
                        // SerializeToXmlElement) and are unescaped back to raw text here. Xml and
                        // Binary values use the inner XML text exactly as it is.
                        if (setObj.SerializeAs == SettingsSerializeAs.String)
                        {
                            inner = Escaper.Unescape(inner);
                        }

                        val.SerializedValue = inner;
                        val.IsDirty = true;
                        localSettings.Add(val);                        
                    }
                }
            }
            // coll goes in as the first argument, so a name in both sets keeps the directory value
            // and the base value is used only for names the directory lacks.
            localSettings = MergeSettings(coll, localSettings);
            // The merged values are written through the base provider only; nothing is sent back
            // to the directory.
            base.SetPropertyValues(context, localSettings); // Local only
            return localSettings;
        }

        /// <summary>
        /// Changes and returns the second argument itself. Items from the first are added only when
        /// their name is missing; for example, if values holds "A" and localSettings holds "A" and
        /// "B", the result keeps values' "A" and adds "B".
        /// </summary>
        SettingsPropertyValueCollection MergeSettings(SettingsPropertyValueCollection localSettings, SettingsPropertyValueCollection values)
        {
            SettingsPropertyValueCollection mergeSettings = values;

            foreach (SettingsPropertyValue value in localSettings)
            {
                if (mergeSettings[value.Name] == null) mergeSettings.Add(value);
            }
            
            return mergeSettings;
        }

        ConnectionStringSettingsCollection ReadConnectionStrings()
        {
            return null;
        }

        /// <summary>
        /// Creates the escaper once and hands the same instance to every later call.
        /// </summary>
        XmlEscaper Escaper
        {
            get
            {
                if (_escaper == null)
                {
                    _escaper = new XmlEscaper();
                }
                return _escaper;
            }
        }

        /// <summary>
        /// Returns true for user scope and false for application scope, and throws
        /// ConfigurationErrorsException when both scope attributes or neither are present.
        /// </summary>
        bool IsUserSetting(SettingsProperty setting)
        {
            bool isUserScoped = setting.Attributes[typeof(UserScopedSettingAttribute)] is UserScopedSettingAttribute;
            bool isAppScoped = setting.Attributes[typeof(ApplicationScopedSettingAttribute)] is ApplicationScopedSettingAttribute;

            if (isUserScoped && isAppScoped)
            {
                throw new ConfigurationErrorsException("BothScopeAttributes");
            }
            if (isUserScoped == false && isAppScoped == false)
            {
                throw new ConfigurationErrorsException("NoScopeAttributes");
            }
            return isUserScoped;
        }

        /// <summary>
        /// Wraps a serialized value in a "value" element in a new document. A byte[] value with
        /// Binary serialization becomes base64 text, and a missing value becomes an empty string.
        /// </summary>
        XmlNode SerializeToXmlElement(SettingsProperty setting, SettingsPropertyValue value)
        {
            XmlElement parent = new XmlDocument().CreateElement("value");

            string serializedString = value.SerializedValue as string;

            if (serializedString == null && setting.SerializeAs == SettingsSerializeAs.Binary)
            {
                byte[] serializedBinary = value.SerializedValue as byte[];
                if (serializedBinary != null)
                {
                    serializedString = Convert.ToBase64String(serializedBinary);
                }
            }
            if (serializedString == null)
            {
                serializedString = string.Empty;
            }

            if (setting.SerializeAs == SettingsSerializeAs.String)
            {
                // String values are escaped so they are stored as text; Xml values go in as markup
                // and must be a well-formed fragment, or setting InnerXml throws.
                serializedString = Escaper.Escape(serializedString);
            }

            parent.InnerXml = serializedString;

            XmlNode xmlDeclaration = null;

            // Only the first XML declaration among the parsed children is removed.
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.XmlDeclaration)
                {
                    xmlDeclaration = node;
                    break;
                }
            }

            if (xmlDeclaration != null)
            {
                parent.RemoveChild(xmlDeclaration);
            }

            return parent;
        }

        /// <summary>
        /// Builds the reverse of what GetSettingElements reads: a root element named after the
        /// context's GroupName, holding one &lt;setting name=".."
        /// serializeAs=".."&gt;&lt;value&gt;..&lt;/value&gt;&lt;/setting&gt; per property, returned
        /// as an XML string.
        /// </summary>
        public string Serialize(ApplicationSettingsBase settings)
        {
            XmlDocument newFile = new XmlDocument();
            // GroupName is used here without the encoding that GetSectionName applies, so it must
            // already be a valid XML element name or CreateElement throws.
            XmlElement settingElement = newFile.CreateElement(settings.Context["GroupName"].ToString());
            newFile.AppendChild(settingElement);

            foreach (SettingsProperty setting in settings.Properties)
            {
                SettingsPropertyValue val = settings.PropertyValues[setting.Name];
                var node = SerializeToXmlElement(setting, val);
                // The value element belongs to another XmlDocument, so it has to be imported into
                // newFile before it can be appended.
                XmlNode newNode = node.CloneNode(true);
                XmlNode sectionNode = newFile.CreateNode(XmlNodeType.Element, "setting", "");
                sectionNode.Attributes.Append(newFile.CreateAttribute("name"));
                sectionNode.Attributes["name"].Value = setting.Name;
                sectionNode.Attributes.Append(newFile.CreateAttribute("serializeAs"));
                sectionNode.Attributes["serializeAs"].Value = setting.SerializeAs.ToString();
            
                settingElement.AppendChild(sectionNode).AppendChild(newFile.ImportNode(newNode, true));
            }
            return newFile.OuterXml;

        }

        /// <summary>
        /// Combines the setting elements from every configuration node the directory returns for
        /// the section. When a name appears more than once, the first occurrence wins, so earlier
        /// nodes in the array take precedence. Any exception ends the read and returns whatever was
        /// collected up to that point. User scope always gives an empty dictionary.
        /// </summary>
        IDictionary ReadSettingsFromDirectory(string sectionName, bool isUserScoped)
        {
            IDictionary storedSettings = new Hashtable();

            try
            {
                if (!isUserScoped)
                {
                    // Read settings from the directory
                    XmlNode[] xmlNodes = Directory.Directory.GetAllConfigurations(sectionName);
                     
                    foreach (XmlNode node in xmlNodes)
                    {
                        XmlNodeReader reader = new XmlNodeReader(node);
                        reader.MoveToContent();

                        SettingElement[] settings = GetSettingElements(reader);

                        foreach (SettingElement element in settings)
                        {
                            if (!storedSettings.Contains(element.Name))
                                storedSettings[element.Name] = new StoredSetting(element.SerializeAs, element.Value.ValueXml);
                        }
                    }

                }
            }
            catch
            {
                // There was a problem reading the settings.
            }

            return storedSettings;
        }

        /// <summary>
        /// Walks every node under the reader and, for each node named "setting" (compared
        /// case-insensitively), reads its name and serializeAs attributes. It then expects the very
        /// next node to be a "value" element; a setting followed by anything else is dropped.
        /// </summary>
        private SettingElement[] GetSettingElements(XmlNodeReader reader)
        {
            var settingValues = new List<SettingElement>();

            while (reader.Read())
            {
                if (reader.Name.ToLower() == "setting")
                {
                    SettingElement settingElement = new SettingElement();

                    settingElement.Name = reader.GetAttribute("name");
                    // Enum.Parse matches case-sensitively here and throws when the attribute is
                    // missing or unknown, which ends the whole read in ReadSettingsFromDirectory.
                    settingElement.SerializeAs = (SettingsSerializeAs)Enum.Parse(typeof(SettingsSerializeAs), reader.GetAttribute("serializeAs"));

                    if (reader.Read())
                    {
                        if (reader.Name.ToLower() == "value")
                        {
                            SettingValueElement valueNode = new SettingValueElement();
                            settingElement.Value = valueNode;

                            // ReadNode consumes the whole value element, children included, and
                            // leaves the reader on the node after it.
                            valueNode.ValueXml = doc.ReadNode(reader);
                            settingValues.Add(settingElement);
                        }
                    }
                }
            }

            return settingValues.ToArray();
        }
        /// <summary>
        /// Passes straight to the base provider, so saved values are stored only locally.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection properties)
        {
            
            base.SetPropertyValues(context, properties);
        }

        /// <summary>
        /// Joins the group name and settings key with a dot, then encodes the result as an XML
        /// name. For example, group "App.Settings" with key "k1" gives "App.Settings.k1", and with
        /// an empty key gives "App.Settings". Characters that are not valid in XML names are
        /// escaped, so a space becomes "_x0020_".
        /// </summary>
        string GetSectionName(SettingsContext context)
        {
            string groupName = (string)context["GroupName"];
            string settingsKey = (string)context["SettingsKey"];

            string sectionName = groupName;
            if (!String.IsNullOrEmpty(settingsKey))
            {
                sectionName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", sectionName, settingsKey);
            }
            
            return XmlConvert.EncodeLocalName(sectionName);
        }
    }
}
