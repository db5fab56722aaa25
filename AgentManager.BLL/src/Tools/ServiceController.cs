/*
 * Extends the framework ServiceController so each service also exposes its executable path. The
 * path is read from the service's key under HKLM\SYSTEM\CurrentControlSet\Services, on the local
 * or a remote machine. The hiding GetServices and dependency properties wrap framework results
 * into this type, so ImagePath is available on every service they return.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace AgentManager.BLL.Tools
{
    /// <summary>
    /// ServiceController che espone anche il percorso dell'eseguibile del servizio
    /// </summary>
    public class ServiceController : System.ServiceProcess.ServiceController
    {
        /// <summary>
        /// Null means the path has not been read yet. After the first read it is cached for the
        /// instance's lifetime.
        /// </summary>
        private string imagePath;
        private ServiceController[] dependentServices;
        private ServiceController[] servicesDependedOn;

        public ServiceController()
        {
        }

        public ServiceController(string name) : base(name)
        {
        }

        public ServiceController(string name, string machineName) : base(name, machineName)
        {
        }

        /// <summary>
        /// Percorso dell'eseguibile del servizio (letto dal registro)
        /// </summary>
        public string ImagePath
        {
            get
            {
                if (imagePath == null)
                {
                    imagePath = GetImagePath();
                }
                return imagePath;
            }
        }

        public new ServiceController[] DependentServices
        {
            get
            {
                // Wrapped once on first access and then cached. Hiding with new means a reference
                // typed as the base class still gets the framework's version.
                return dependentServices ?? (dependentServices = GetServices(base.DependentServices));
            }
        }

        public new ServiceController[] ServicesDependedOn
        {
            get
            {
                return servicesDependedOn ?? (servicesDependedOn = GetServices(base.ServicesDependedOn));
            }
        }

        public static new ServiceController[] GetServices()
        {
            return GetServices(System.ServiceProcess.ServiceController.GetServices());
        }

        private string GetImagePath()
        {
            string registryPath = @"SYSTEM\CurrentControlSet\Services\" + ServiceName;
            // "." means the local machine. Any other name opens that machine's registry remotely.
            RegistryKey keyHKLM = MachineName == "." ? Registry.LocalMachine : RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, MachineName);

            using (RegistryKey key = keyHKLM.OpenSubKey(registryPath))
            {
                string value = key.GetValue("ImagePath").ToString();
                // rimuovo le virgolette iniziali e finali
                int closingQuote = value.IndexOf('"', 1);
                // A quoted value is cut to the text between the quotes. For example, "C:\A\x.exe"
                // -s has its closing quote at index 11, so Substring(1, 10) gives C:\A\x.exe.
                // Without a closing quote, everything after the opening quote is kept. Unquoted
                // values pass through unchanged.
                if (value.StartsWith("\""))
                    value = value.Substring(1, (closingQuote > 0 ? closingQuote : value.Length) - 1);

                return ExpandEnvironmentVariables(value);
            }
        }

        private string ExpandEnvironmentVariables(string path)
        {
            return Environment.ExpandEnvironmentVariables(path);
        }

        private static ServiceController[] GetServices(System.ServiceProcess.ServiceController[] systemServices)
        {
            List<ServiceController> services = new List<ServiceController>(systemServices.Length);
            foreach (System.ServiceProcess.ServiceController service in systemServices)
            {
                // Each framework controller is replaced by a new instance created from its service
                // name and machine name.
                services.Add(new ServiceController(service.ServiceName, service.MachineName));
            }
            return services.ToArray();
        }
    }
}
