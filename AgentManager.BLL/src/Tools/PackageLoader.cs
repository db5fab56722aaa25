using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.IO;


namespace AgentManager.BLL.Tools
{
    /// <summary>
    /// Finds the agent install folder by checking the exact service name, then any service whose
    /// name starts with that prefix, then the registry product entries.
    /// </summary>
    public static class PackageLoader
    {
        #region KeyName and ProductName

        // Cerca in tutti i servizi indipendentemente da dove si trovi il servizio sul file system
        private const string SERVICE_SEARCH_STRING = "DatumAgent";

        // Parte il path del agente cercandolo a seconda che sia installato come 32 o come 64 bit
        // rispetto alla macchina che stiamo utilizzando
        private static readonly string _keyName32bit = @"SOFTWARE\Velderen\Products";
        /// <summary>
        /// This registry view is tried only when the plain SOFTWARE key is absent.
        /// </summary>
        private static readonly string _keyName64bit = @"SOFTWARE\Wow6432Node\Velderen\Products";
        // Nome del agente
        private static readonly string _agentProductName = "Dicom Agent";

        #endregion

        /// <summary>
        /// Ottiene la cartella dove è installato l'agente
        /// </summary>
        /// <returns></returns>
        public static string LoadAgentFolderInstallation()
        {

            string agentInstallationPath;

            // Effettuiamo la ricerca del agente sui servizi installati
            // Se non trovato effettuo una ricerca su tutti i servizi che partono con SERVICE_SEARCH_STRING ("DatumAgent")
            // Se questi non esistono grazie al nome dei programmi installati (chiave: HKLM/{SOFTWARE/ WOW6432Node}/.../Products)
            // effettuiamo una ricerca del path grazie ai programmi installati direttamente su di esso
            // (chiave: HKLM/SOFTWARE/.../Products/NOME_AGENTE/Configuration)
            ServiceController service = ServiceController.GetServices().SingleOrDefault(s => s.ServiceName.Equals(SERVICE_SEARCH_STRING, StringComparison.OrdinalIgnoreCase));
            if (null == service)
            {
                // The first prefix match is taken, in whatever order GetServices returns the
                // services.
                service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.StartsWith(SERVICE_SEARCH_STRING, StringComparison.OrdinalIgnoreCase));
                if (null == service)
                {
                    // Effettuo la ricerca del agente installato in HKLM/{SOFTWARE/ WOW6432Node}/.../Products grazie al nome del agente "Dicom Agent"
                    // (chiave: HKLM/SOFTWARE/.../Products/Dicom Agent/Configuration)
                    agentInstallationPath = String.Empty;

                    RegistryKey rkey = Registry.LocalMachine.OpenSubKey(_keyName32bit, false);

                    if (null == rkey)
                    {
                        rkey = Registry.LocalMachine.OpenSubKey(_keyName64bit, false);
                    }

                    if (null == rkey)
                    {
                        Debug.WriteLine(String.Format("Registry keys {0} or {1} not found!", _keyName32bit, _keyName64bit));
                        // Returns an empty string, never null, when no product key exists.
                        return agentInstallationPath;
                    }

                    // Lista delle chiavi presenti
                    var productSubKeyNames = rkey.GetSubKeyNames();
                    // Ciclo tutti quelli con il nome aggente
                    foreach (string productName in productSubKeyNames)
                    {
                        // The comparison is exact and case-sensitive.
                        if (productName == _agentProductName)
                        {
                            // Se l'agente è installato ho il riferimento al path del eseguibile
                            var subKeyConfiguration = rkey.OpenSubKey(String.Format(@"{0}\Configuration", productName), false);
                            if (null == subKeyConfiguration)
                                continue;

                            // Lista delle chiavi e relativi valori
                            var valueNames = subKeyConfiguration.GetValueNames();
                            // Ciclo per vedere se il valore è del tipo ExpandString / String
                            foreach (string valueName in valueNames)
                            {
                                // GetValueKind is read twice per value; any value kind other than
                                // String or ExpandString is skipped.
                                if ((subKeyConfiguration.GetValueKind(valueName) != RegistryValueKind.ExpandString) &&
                                    (subKeyConfiguration.GetValueKind(valueName) != RegistryValueKind.String))
                                    continue;

                                // Ok i valori son di tipo stringa
                                string value = subKeyConfiguration.GetValue(valueName) as string;

                                if (String.IsNullOrEmpty(value))
                                    continue;

                                // Each string value naming an existing file overwrites the result,
                                // so the last such value wins. A value that is not a valid path
                                // makes FileInfo throw.
                                FileInfo fi = new FileInfo(value);
                                if (fi.Exists)
                                    agentInstallationPath = fi.DirectoryName;
                            }


                            // Only the first product key with the agent name is checked.
                            break;
                        }
                    }

                    return agentInstallationPath;
                }
                else
                {
                    // Effettuo la ricerca del agente installato nei servizi grazie al nome del servizio specificato in SERVICE_SEARCH_STRING : "DatumAgent"
                    // In questo caso la cartella d'installazione non ha numeri alla fine (se ha un numero alla fine la rimuovo)
                    string path = Directory.GetParent(service.ImagePath).FullName;

                    // Strips every digit from the last folder name, for example "Agent2" becomes
                    // "Agent". Replace acts on every occurrence of that name in the path, not only
                    // the last segment.
                    path = path.Replace(Path.GetFileName(path), Regex.Replace(Path.GetFileName(Directory.GetParent(service.ImagePath).FullName), @"\d", string.Empty));
                    return path;
                }
            }


            // Effettuo la ricerca del agente installato nei servizi grazie al nome del servizio specificato in SERVICE_SEARCH_STRING : "DatumAgent"   
            return Path.GetDirectoryName(service.ImagePath);
        }
    }
}
