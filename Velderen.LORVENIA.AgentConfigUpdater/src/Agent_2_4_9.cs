/*
 * Ensures the runtime assembly-binding section of the agent service configuration exists and
 * carries the binding redirects listed for this step. It finds or creates runtime, then its
 * assemblyBinding child in the urn:schemas-microsoft-com:asm.v1 namespace, then an
 * EnterpriseLibrary probing entry. It then passes each dependent assembly's name, public key
 * token, old version range and new version to Helper.CreateOrUpdateAssemblyBinding. The passed
 * XDocument is modified in place and returned.
 */
using System.Linq;
using System.Xml.Linq;
using Velderen.LORVENIA.CommonConfigUpdater;

namespace Velderen.LORVENIA.AgentConfigUpdater
{
    public class Agent_2_4_9 : IUpdateConfig
    {
        public XDocument UpdateConfig(XDocument xDoc)
        {
            // Binding elements are matched in this namespace, while runtime itself is looked up
            // without one, as in standard .NET config files.
            XNamespace ns = "urn:schemas-microsoft-com:asm.v1";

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
                // A runtime element created here is empty, so the flag lets the next step skip the
                // assemblyBinding lookup and create one directly.
                RuntimeSectionExists = false;
            }

            XElement assemblyBinding = RuntimeSectionExists ? runtime.Element(ns + "assemblyBinding") : null;
            if (assemblyBinding == null)
            {
                assemblyBinding = new XElement(ns + "assemblyBinding");
                runtime.Add(assemblyBinding);
            }

            //Common settings
            XElement probing = assemblyBinding.Elements(ns + "probing").Where(
                x => x.Attribute("privatePath").Value == "EnterpriseLibrary")
                .FirstOrDefault();

            // Probing entries written without the namespace also count as present; a match found
            // here is kept as it stands rather than replaced with a namespaced copy.
            if (probing == null)
                probing = assemblyBinding.Elements("probing").Where(
                    x => x.Attribute("privatePath").Value == "EnterpriseLibrary")
                    .FirstOrDefault();

            if (probing == null)
            {
                probing = new XElement(ns + "probing");
                probing.SetAttributeValue("privatePath", "EnterpriseLibrary");

                // AddFirst puts a new probing entry ahead of every existing child of
                // assemblyBinding, dependentAssembly entries included.
                assemblyBinding.AddFirst(probing);
            }

            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "Newtonsoft.Json", "30ad4fe6b2a6aeed", "0.0.0.0-13.0.0.0", "13.0.0.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Runtime.CompilerServices.Unsafe", "b03f5f7f11d50a3a", "0.0.0.0-4.0.6.0", "4.0.6.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Threading.Tasks.Extensions", "cc7b13ffcd2ddd51", "0.0.0.0-4.2.0.1", "4.2.0.1", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.ValueTuple", "cc7b13ffcd2ddd51", "0.0.0.0-4.0.3.0", "4.0.3.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Buffers", "cc7b13ffcd2ddd51", "0.0.0.0-4.0.3.0", "4.0.3.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Security.Cryptography.Pkcs", "b03f5f7f11d50a3a", "0.0.0.0-7.0.0.3", "7.0.0.3", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Net.Http", "b03f5f7f11d50a3a", "0.0.0.0-4.2.0.0", "4.2.0.0", ns);
            Helper.CreateOrUpdateAssemblyBinding(assemblyBinding, "System.Text.Encodings.Web", "cc7b13ffcd2ddd51", "0.0.0.0-4.0.5.0", "4.0.5.0", ns);

            return xDoc;
        }
    }
}
