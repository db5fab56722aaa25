/*
 * Adds an ftpAscii message handler entry and three assembly binding redirects to the agent service
 * configuration. The MessageHandlers section is found or created under the root before Helper is
 * called on it. So are the runtime/assemblyBinding section and its EnterpriseLibrary probing
 * entry, using the same lookup steps as Agent_2_4_9. The passed XDocument is modified in place and
 * returned.
 */
using System.Linq;
using System.Xml.Linq;
using Velderen.LORVENIA.CommonConfigUpdater;

namespace Velderen.LORVENIA.AgentConfigUpdater
{
    public class Agent_2_6_6 : IUpdateConfig
    {
        public XDocument UpdateConfig(XDocument xDoc)
        {
            XNamespace ns = "urn:schemas-microsoft-com:asm.v1";

            //*******************************
            // Velderen.Communications.AgentService.exe.Config
            // Velderen.Communications.Framework\ConfigurationHandlers\MessageHandlers
            //
            XElement messageHandlers = xDoc.Root.Element("MessageHandlers");

            if (messageHandlers == null)
            {
                messageHandlers = new XElement("MessageHandlers");
                xDoc.Root.Add(messageHandlers);
            }

            // ftpAscii is given the same handler type that Agent_2_4_11 passes for the ftp key, so
            // both keys name FtpMessageHandler.
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "ftpAscii", "Velderen.Communications.FtpMessageHandler, Velderen.Communications");

            //*******************************
            // Velderen.Communications.AgentService.exe.Config
            // runtime/assemblyBinding/dependentAssembly
            //
            bool RuntimeSectionExists = true;
            XElement runtime = xDoc.Root.Element("runtime");
            if (runtime == null)
            {
                runtime = new XElement("runtime");
                xDoc.Root.Add(runtime);
                RuntimeSectionExists = false;
            }

            // When runtime was created just above, the null branch builds assemblyBinding without
            // searching.
            XElement assemblyBinding = RuntimeSectionExists ? runtime.Element(ns + "assemblyBinding") : null;
            if (assemblyBinding == null)
            {
                assemblyBinding = new XElement(ns + "assemblyBinding");
                runtime.Add(assemblyBinding);
            }

            //Common settings
            XElement probing = assemblyBinding.Elements(ns + "probing").Where(x => x.Attribute("privatePath").Value == "EnterpriseLibrary").FirstOrDefault();
            // A probing entry lacking the asm.v1 namespace also counts as present and is left as
            // it is.
            if (probing == null)
                probing = assemblyBinding.Elements("probing").Where(x => x.Attribute("privatePath").Value == "EnterpriseLibrary").FirstOrDefault();
            if (probing == null)
            {
                probing = new XElement(ns + "probing");
                probing.SetAttributeValue("privatePath", "EnterpriseLibrary");

                // A created probing entry is placed before all other children of assemblyBinding.
                assemblyBinding.AddFirst(probing);
            }

            // Agent_2_6_3 passes the same range and target for this assembly, and the
            // System.Net.Http call repeats the values from Agent_2_4_9.
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Runtime.CompilerServices.Unsafe", "b03f5f7f11d50a3a", "0.0.0.0-6.0.1.0", "6.0.1.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Text.Json", "cc7b13ffcd2ddd51", "0.0.0.0-4.0.1.2", "4.0.1.2", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Net.Http", "b03f5f7f11d50a3a", "0.0.0.0-4.2.0.0", "4.2.0.0", ns);

            return xDoc;
        }
    }
}
