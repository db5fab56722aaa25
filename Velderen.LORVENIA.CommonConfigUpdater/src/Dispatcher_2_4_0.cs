/*
 * Upgrades a configuration document in place and returns the same instance. It first makes sure
 * runtime contains an assemblyBinding element in the asm.v1 namespace. Inside it, the code adds an
 * EnterpriseLibrary probing path if none exists and sets binding redirects for six assemblies
 * through Helper.CreateOrUpdateAssemblyBinding. It then makes sure a MessageHandlers element
 * exists and writes nine handler key/value entries through Helper.CreateOrUpdateKeyValueSection.
 * Each helper updates a matching entry instead of adding a second one, so running this step again
 * on its own output leaves the element counts unchanged.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Velderen.LORVENIA.CommonConfigUpdater
{
    public class Dispatcher_2_4_0 : IUpdateConfig
    {
        public XDocument UpdateConfig(XDocument xDoc)
        {
            // Prepare xmlns
            XNamespace ns = "urn:schemas-microsoft-com:asm.v1";

            // Stays true when runtime already exists; false means runtime was just created empty,
            // so looking for an existing assemblyBinding inside it can be skipped.
            bool hasRuntime = true;
            // runtime node
            XElement nodeRuntime = xDoc.Root.Element("runtime");
            if(nodeRuntime == null)
            {
                nodeRuntime = new XElement("runtime");
                xDoc.Root.Add(nodeRuntime);
                hasRuntime = false;
            }
            // Only an assemblyBinding in the asm.v1 namespace counts; one without that namespace
            // is not matched, and a second, namespaced one is added beside it.
            XElement nodeAssemblyBinding = hasRuntime ? nodeRuntime.Element(ns + "assemblyBinding") : null;
            if (nodeAssemblyBinding == null)
            {
                nodeAssemblyBinding = new XElement(ns + "assemblyBinding");
                nodeRuntime.Add(nodeAssemblyBinding);
            }
            // Probing is looked for first in the namespace and then without it, so either form
            // found in the file is reused. Every probing element checked is expected to carry a
            // privatePath attribute.
            XElement nodeProbing = nodeAssemblyBinding.Elements(ns + "probing").Where(x => x.Attribute("privatePath").Value == "EnterpriseLibrary").FirstOrDefault();
            if (nodeProbing == null)
                nodeProbing = nodeAssemblyBinding.Elements("probing").Where(x => x.Attribute("privatePath").Value == "EnterpriseLibrary").FirstOrDefault();
            if (nodeProbing == null)
            {
                nodeProbing = new XElement(ns + "probing");
                nodeProbing.SetAttributeValue("privatePath", "EnterpriseLibrary");
                // AddFirst puts the new probing entry ahead of any dependentAssembly entries
                // already present.
                nodeAssemblyBinding.AddFirst(nodeProbing);
            }
            

            Helper.CreateOrUpdateAssemblyBinding(nodeAssemblyBinding, "Newtonsoft.Json", "30ad4fe6b2a6aeed", "0.0.0.0-13.0.0.0", "13.0.0.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(nodeAssemblyBinding, "System.Runtime.CompilerServices.Unsafe", "b03f5f7f11d50a3a", "0.0.0.0-4.0.6.0", "4.0.6.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(nodeAssemblyBinding, "System.Threading.Tasks.Extensions", "cc7b13ffcd2ddd51", "0.0.0.0-4.2.0.1", "4.2.0.1", ns);
            Helper.CreateOrUpdateAssemblyBinding(nodeAssemblyBinding, "System.ValueTuple", "cc7b13ffcd2ddd51", "0.0.0.0-4.0.3.0", "4.0.3.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(nodeAssemblyBinding, "System.Buffers", "cc7b13ffcd2ddd51", "0.0.0.0-4.0.3.0", "4.0.3.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(nodeAssemblyBinding, "System.Security.Cryptography.Pkcs", "b03f5f7f11d50a3a", "0.0.0.0-7.0.0.3", "7.0.0.3", ns);


            // MessageHandlers
            XElement nodeMessageHandlers = xDoc.Root.Element("MessageHandlers");
            // MessageHandlers is looked up and created without a namespace, directly under the
            // root.
            if (nodeMessageHandlers == null)
            {
                nodeMessageHandlers = new XElement("MessageHandlers");
                xDoc.Root.Add(nodeMessageHandlers);
            }
            // Each value is an assembly-qualified type name in the form "Type, Assembly". A key
            // that already exists has its value overwritten, and the other attributes on that
            // element stay as they were.
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "ftp", "Velderen.Communications.FtpMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "sftp", "Velderen.Communications.SftpMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "http", "Velderen.Communications.HttpMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "msmq", "Velderen.Communications.MSMQMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "remoting", "Velderen.Communications.RemotingHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "filesystem", "Velderen.Communications.FileMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "webapi", "Velderen.Communications.WebApiMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "AgentAS2", "Velderen.Communications.AS2MessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(nodeMessageHandlers, "ServerAS2", "Velderen.Communications.AS2ExternMessageHandler, Velderen.Communications");

            return xDoc;
        }
    }
}
