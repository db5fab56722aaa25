/*
 * Static LINQ to XML helpers that edit configuration documents in place, along with helpers for a
 * service account stored in a service config. The entry helpers come in pairs. The CreateOrUpdate
 * form finds the first element whose identifying attribute matches, then either appends a new
 * element or rewrites only the value. The CreateIfNotExists form appends a new element but never
 * touches one that exists. The service account helpers read ServiceAccount/AccountName, Password
 * and IsPasswordEncrypted, and they ask WMI which account a Windows service runs under.
 * CreateOrUpdateServiceAccountInServiceConfig calls CreateServiceAccountNodeIfNotExist before it
 * writes, so its element lookups always find their targets.
 */
using Velderen.LORVENIA.Common.Utility;
using System;
using System.Linq;
using System.Management;
using System.Xml.Linq;

namespace Velderen.LORVENIA.CommonConfigUpdater
{
    public static class Helper
    {

        #region -	Section Runtime ---------------------------------------------------------------------------------------

        /// <summary>
        /// Matches the first dependentAssembly whose assemblyIdentity name equals
        /// assemblyIdentityName. Every dependentAssembly under nodeAssemblyBinding must have an
        /// assemblyIdentity with a name attribute for the lookup to work.
        /// </summary>
        public static void CreateOrUpdateAssemblyBinding(XElement nodeAssemblyBinding, string assemblyIdentityName, string publicKeyToken, string oldVersion, string newVersion, XNamespace ns)
        {
            XElement nodeDependentAssembly = nodeAssemblyBinding.Elements(ns + "dependentAssembly").Where(x => x.Element(ns + "assemblyIdentity").Attribute("name").Value == assemblyIdentityName).FirstOrDefault();
            if (nodeDependentAssembly == null)
            {
                XElement nodeAssemblyIdentity = new XElement(ns + "assemblyIdentity");
                nodeAssemblyIdentity.SetAttributeValue("name", assemblyIdentityName);
                nodeAssemblyIdentity.SetAttributeValue("publicKeyToken", publicKeyToken);
                nodeAssemblyIdentity.SetAttributeValue("culture", "neutral");

                XElement nodeBindingRedirect = new XElement(ns + "bindingRedirect");
                nodeBindingRedirect.SetAttributeValue("oldVersion", oldVersion);
                nodeBindingRedirect.SetAttributeValue("newVersion", newVersion);

                // Costruisce dependentAssembly
                nodeDependentAssembly = new XElement(ns + "dependentAssembly");
                nodeDependentAssembly.Add(nodeAssemblyIdentity);
                nodeDependentAssembly.Add(nodeBindingRedirect);

                // Add appends the new entry at the end, so it lands after the probing element that
                // the dispatcher places first.
                nodeAssemblyBinding.Add(nodeDependentAssembly);
            }
            else
            {
                // For an existing entry, only the redirect changes; the publicKeyToken and culture
                // stay as stored. The matched entry must already contain a bindingRedirect.
                XElement nodeBindingRedirect = nodeDependentAssembly.Element(ns + "bindingRedirect");
                nodeBindingRedirect.SetAttributeValue("oldVersion", oldVersion);
                nodeBindingRedirect.SetAttributeValue("newVersion", newVersion);
            }
        }
        #endregion --------------------------------------------------------------------------------------------------------


        #region -	MessageHandlers Section -------------------------------------------------------------------------------

        public static void CreateOrUpdateKeyValueSection(XElement parentNode, string key, string value)
        {
            // Every add element under parentNode must carry a key attribute. The key comparison is
            // exact and case-sensitive, so "FTP" and "ftp" are separate entries.
            XElement nodeKeyValue = parentNode.Elements("add").Where(x => x.Attribute("key").Value == key).FirstOrDefault();
            if (nodeKeyValue == null)
            {
                XElement newNode = new XElement("add");
                newNode.SetAttributeValue("key", key);
                newNode.SetAttributeValue("value", value);
                parentNode.Add(newNode);
            }
            else
            {
                nodeKeyValue.SetAttributeValue("value", value);
            }
        }

        /// <summary>
        /// Unlike CreateOrUpdateKeyValueSection, an existing value is never changed.
        /// </summary>
        public static void CreateIfNotExistsKeyValueSection(XElement parentNode, string key, string value)
        {
            XElement nodeKeyValue = parentNode.Elements("add").Where(x => x.Attribute("key").Value == key).FirstOrDefault();
            if (nodeKeyValue == null)
            {
                XElement newNode = new XElement("add");
                newNode.SetAttributeValue("key", key);
                newNode.SetAttributeValue("value", value);
                parentNode.Add(newNode);
            }
        }
        #endregion --------------------------------------------------------------------------------------------------------

        #region -	Applicatio section ------------------------------------------------------------------------------------

        /// <summary>
        /// Handles setting elements that have a name attribute, a serializeAs attribute and a value
        /// child element. A new setting is built with all three.
        /// </summary>
        public static void CreateOrUpdateNameValueSection(XElement parentNode, string name, string value, string serializeAs)
        {
            XElement nodeKeyValue = parentNode.Elements("setting").Where(x => x.Attribute("name").Value == name).FirstOrDefault();
            if (nodeKeyValue == null)
            {
                XElement newNode = new XElement("setting", new XAttribute("name", name), new XAttribute("serializeAs", serializeAs), new XElement("value", value));
                parentNode.Add(newNode);
            }
            else
            {
                // Replaces only the text of the existing value child, which must be present; the
                // serializeAs of an existing setting is never changed.
                nodeKeyValue.Element("value").Value = value;
            }
        }

        /// <summary>
        /// serializeAs is used only when a new setting is created; an existing setting with the
        /// same name is left exactly as it is.
        /// </summary>
        public static void CreateIfNotExistsNameValueSection(XElement parentNode, string name, string value, string serializeAs)
        {
            XElement nodeKeyValue = parentNode.Elements("setting").Where(x => x.Attribute("name").Value == name).FirstOrDefault();
            if (nodeKeyValue == null)
            {
                XElement newNode = new XElement("setting", new XAttribute("name", name), new XAttribute("serializeAs", serializeAs), new XElement("value", value));
                parentNode.Add(newNode);
            }
        }

        /// <summary>
        /// Returns an empty string when either ServiceAccount or AccountName is missing. Otherwise
        /// it returns the element text, which can itself be empty.
        /// </summary>
        public static string GetAccountNamePropertyFromServiceConfig(XDocument xDoc)
        {
            if (xDoc.Root.Element("ServiceAccount") == null)
                return string.Empty;

            if (xDoc.Root.Element("ServiceAccount").Element("AccountName") == null)
                return string.Empty;

            return xDoc.Root.Element("ServiceAccount").Element("AccountName").Value;
        }

        public static string GetPasswordPropertyFromServiceConfig(XDocument xDoc)
        {
            bool isPasswordEncrypted = false;

            if (xDoc.Root.Element("ServiceAccount") == null)
                return string.Empty;
            // Both Password and IsPasswordEncrypted must be present; if either is missing the
            // result is empty, even when a password is stored.
            if (xDoc.Root.Element("ServiceAccount").Element("Password") == null || xDoc.Root.Element("ServiceAccount").Element("IsPasswordEncrypted") == null)
                return string.Empty;

            string password = xDoc.Root.Element("ServiceAccount").Element("Password").Value;
            // TryParse accepts "true" or "false" in any letter case. Any other text leaves the
            // flag false, so the stored password is returned unchanged instead of being decrypted.
            bool.TryParse(xDoc.Root.Element("ServiceAccount").Element("IsPasswordEncrypted").Value, out isPasswordEncrypted);
            if (isPasswordEncrypted)
                return PasswordManager.Decrypt(password);
            
            return password;
        }

        public static string GetWindowsServiceExecutionUserName(string serviceName)
        {
            // Builds a WQL string literal. A null name becomes empty. Backslashes are doubled
            // before quotes are escaped, so the backslash added in front of a quote is not doubled
            // again: a'b becomes a\'b, and a\b becomes a\\b.
            string escapedServiceName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            string wmiQuery = ("SELECT StartName FROM Win32_Service WHERE Name = '" + escapedServiceName + "'");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery))
            {
                // Returns the StartName of the first matching service, or null if that property is
                // not a string. When no service matches, the loop never runs and the method
                // returns an empty string.
                foreach (ManagementObject ob in searcher.Get())
                    return ob["StartName"] as string;
            }
            return string.Empty;
        }

        /// <summary>
        /// The node structure is created first, so the Element chains below never find a missing
        /// element.
        /// </summary>
        public static void CreateOrUpdateServiceAccountInServiceConfig(XDocument xDoc, string userInServiceConfig, string executionUserName, bool canBeOverwrite = true)
        {
            //Create service account node if it does not exist
            Helper.CreateServiceAccountNodeIfNotExist(xDoc);

            // The single & still gives the boolean AND, but it evaluates both sides. The name
            // comparison is ordinal and case-sensitive, so "LocalSystem" and "localsystem" count
            // as different and trigger an overwrite.
            if (userInServiceConfig != executionUserName & canBeOverwrite)
            {
                xDoc.Root.Element("ServiceAccount").Element("AccountName").SetValue(executionUserName);
                // Once the account is replaced, the old password no longer applies, so it is
                // cleared and marked as unencrypted.
                xDoc.Root.Element("ServiceAccount").Element("Password").SetValue("");
                xDoc.Root.Element("ServiceAccount").Element("IsPasswordEncrypted").SetValue("false");
            }


        }

        public static void CreateServiceAccountNodeIfNotExist(XDocument xDoc)
        {
            // Only the first ServiceAccount element under the root is used.
            XElement serviceAccountElement = xDoc.Root.Elements("ServiceAccount").FirstOrDefault();

            if(serviceAccountElement == null)
            {
                // A missing ServiceAccount is created with three empty children.
                xDoc.Root.Add(new XElement("ServiceAccount"));
                serviceAccountElement = xDoc.Root.Element("ServiceAccount");

                serviceAccountElement.Add(new XElement("AccountName"));
                serviceAccountElement.Add(new XElement("Password"));
                serviceAccountElement.Add(new XElement("IsPasswordEncrypted"));

            }
            else
            {
                // When ServiceAccount already exists, only the missing children are appended, at
                // the end. Children that are present keep their values and positions.
                XElement accountNameElement = serviceAccountElement.Elements("AccountName").FirstOrDefault();
                XElement passwordNameElement = serviceAccountElement.Elements("Password").FirstOrDefault();
                XElement isPassWordEncryptedNameElement = serviceAccountElement.Elements("IsPasswordEncrypted").FirstOrDefault();

                if (accountNameElement == null) serviceAccountElement.Add(new XElement("AccountName"));
                if (passwordNameElement == null) serviceAccountElement.Add(new XElement("Password"));
                if (isPassWordEncryptedNameElement == null) serviceAccountElement.Add(new XElement("IsPasswordEncrypted"));

            }
        }
        #endregion --------------------------------------------------------------------------------------------------------

    }
}
