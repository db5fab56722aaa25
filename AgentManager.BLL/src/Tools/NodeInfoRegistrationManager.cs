/*
 * Keeps a node's registration data in NodeInfoRegistration.json inside a given folder. Every save
 * follows the same load, modify, write pattern. LoadNodeInfoRegistration reads the file, or
 * creates an empty model, and records the full path in FileName. One part is then changed, and the
 * whole model is written back to that path, so fields a given save does not touch keep their
 * stored values. Each save first logs to Serilog and the event aggregator. On an exception it logs
 * an error instead of throwing, and only SaveInOutFolders reports the outcome to its caller, as a
 * bool.
 */
using AgentManager.BLL.EventAggregator;
using AgentManager.BLL.Models;
using AgentsDashboard.EventAggregator;
using AgentsDashboard.Models;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AgentManager.BLL.Tools
{
    public class NodeInfoRegistrationManager
    {
        #region 
        /// <summary>
        /// Relative file name. It is always combined with a caller-supplied folder, by both
        /// GetNodeInfoRegistrationPath and LoadNodeInfoRegistration.
        /// </summary>
        private static readonly string _node_info_registration_file = @"NodeInfoRegistration.json";
        #endregion

        /// <summary>
        /// Ottiene il percorso del file di configurazione
        /// </summary>
        /// <param name="rootAgentPath">cartella radice del agente</param>
        /// <returns></returns>
        public static string GetNodeInfoRegistrationPath(string rootAgentPath)
        {
            return Path.Combine(rootAgentPath, _node_info_registration_file);
        }

        /// <summary>
        /// Ottiene le informazioni sul nodo
        /// </summary>
        /// <param name="configPath">cartella dove risiede il file di configurazione</param>
        /// <returns></returns>
        public static NodeInfoRegistrationModel LoadNodeInfoRegistration(string configPath)
        {
            // Same combination as GetNodeInfoRegistrationPath, so both point at the same file for
            // the same folder.
            string infoPath = Path.Combine(configPath, _node_info_registration_file);

            NodeInfoRegistrationModel nodeInfoRegistration = null;
            // A missing file is not an error. The method returns an empty model whose FileName
            // points at where the file should be, so the first save creates it.
            if (File.Exists(infoPath))
            {
                using (StreamReader file = File.OpenText(infoPath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    // Read or parse exceptions are not caught here. They propagate to the caller;
                    // the save methods catch them and report the failure.
                    nodeInfoRegistration = (NodeInfoRegistrationModel)serializer.Deserialize(file, typeof(NodeInfoRegistrationModel));
                }
            }

            // se il deserialize fallisce ritorniamo un oggetto vuoto
            if (null == nodeInfoRegistration)
                nodeInfoRegistration = new NodeInfoRegistrationModel();

            // imposto il nome del file da lui riletto
            nodeInfoRegistration.FileName = infoPath;

            // FileName is set on every returned model, including a fresh one, so callers can write
            // back without rebuilding the path.
            return nodeInfoRegistration;
        }

        /// <summary>
        /// Salvataggio delle informazioni IN/OUT
        /// </summary>
        /// <param name="configPath">cartella dove risiede il file di configurazione</param>
        public static bool SaveInOutFolders(string configPath, bool invioRicezioneSdiEnable,
                                                               List<(string type, string clientFolder, string standardFolder)> foldersIn,
                                                               List<(string type, string clientFolder, string standardFolder)> foldersOut,
                                                               bool noSDIEnable,
                                                               bool passiveCassettoFiscaleEnable,
                                                               bool ordiniNSOEnable,
                                                               bool erpPackEnable,
                                                               bool docAnalogiciEnable,
                                                               bool passiveNoMetadatoEnable,
                                                               bool invioRicezioneSdiIntermedioEnable)
        {
            // Stays true unless something inside the try throws.
            bool result = true;

            // The information message goes to Serilog and to the event aggregator before any file
            // access, so an attempt is logged even when it fails.
            var msg = string.Format("SaveInOutFolders \"{0}\"", configPath);
            Serilog.Log.Information(msg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
            {
                Type = TypeMessage.Information,
                Message = msg,
                Date = DateTime.Now
            });

            try
            {
                // Carico le info di registrazione
                NodeInfoRegistrationModel nodeInfoRegistration = LoadNodeInfoRegistration(configPath);
                // Both lists are rebuilt from scratch, so folders saved earlier are discarded. If
                // every flag is false, empty lists are written.
                nodeInfoRegistration.FoldersIn = new List<LinkedFolders>();
                nodeInfoRegistration.FoldersOut = new List<LinkedFolders>();

                //compilo l'oggetto con le relative cartelle di IN/OUT
                if (invioRicezioneSdiEnable)
                {
                    // Entries are selected by exact, case-sensitive comparison of the tuple's type
                    // string with the enum member name. Entries whose type matches no enabled flag
                    // are silently dropped, and duplicates are kept. A null list or a null type
                    // string throws here, so the method logs and returns false.
                    foreach (var folderIN in foldersIn.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.In_Standard))))
                        nodeInfoRegistration.FoldersIn.Add(new LinkedFolders() { Type = TypeFolder.In_Standard, ClientFolder = folderIN.clientFolder, StandardFolder = folderIN.standardFolder });

                    // Standard output folders accept two types. Their StandardFolder is kept, as
                    // it is for the In_Standard input above.
                    foreach (var folderOUT in foldersOut.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.Out_Export)) || x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.Out_Notification))))
                        nodeInfoRegistration.FoldersOut.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderOUT.type), ClientFolder = folderOUT.clientFolder, StandardFolder = folderOUT.standardFolder });
                }

                //se siamo nel caso invio NO SDI inseriamo la cartella IN
                if (noSDIEnable)
                {
                    // For this flow and the ones that follow except the intermediate one,
                    // StandardFolder is always stored as an empty string, whatever the caller
                    // passed.
                    foreach (var folderIN in foldersIn.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.In_NoSdi))))
                        nodeInfoRegistration.FoldersIn.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderIN.type), ClientFolder = folderIN.clientFolder, StandardFolder = string.Empty });
                }

                //se siamo nel caso passivo cassetto fiscale inseriamo la cartella IN
                if (passiveCassettoFiscaleEnable)
                {
                    foreach (var folderIN in foldersIn.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.In_PassiveCassettoFiscale))))
                        nodeInfoRegistration.FoldersIn.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderIN.type), ClientFolder = folderIN.clientFolder, StandardFolder = string.Empty });
                }

                //se siamo nel caso ORDINI NSO
                if (ordiniNSOEnable)
                {
                    // NSO orders use their own In_OrdiniNsoCassettoFiscale input type. Each input
                    // type is handled only in its own flag block.
                    foreach (var folderIN in foldersIn.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.In_OrdiniNsoCassettoFiscale))))
                        nodeInfoRegistration.FoldersIn.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderIN.type), ClientFolder = folderIN.clientFolder, StandardFolder = string.Empty });
                }

                //se siamo nel caso erpPack
                if (erpPackEnable)
                {
                    foreach (var folderIN in foldersIn.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.In_ErpPack))))
                        nodeInfoRegistration.FoldersIn.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderIN.type), ClientFolder = folderIN.clientFolder, StandardFolder = string.Empty });

                    // Conservation entries are written before Notification entries. For example,
                    // an input of [Notification A, Conservation B] is saved as [B, A].
                    foreach (var folderOUT in foldersOut.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.ErpPackConservation))))
                        nodeInfoRegistration.FoldersOut.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderOUT.type), ClientFolder = folderOUT.clientFolder, StandardFolder = string.Empty });

                    foreach (var folderOUT in foldersOut.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.ErpPackNotification))))
                        nodeInfoRegistration.FoldersOut.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderOUT.type), ClientFolder = folderOUT.clientFolder, StandardFolder = string.Empty });
                }

                //se siamo nel caso passivo documenti analogici
                if (docAnalogiciEnable)
                {
                    foreach (var folderIN in foldersIn.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.In_Analogici))))
                        nodeInfoRegistration.FoldersIn.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderIN.type), ClientFolder = folderIN.clientFolder, StandardFolder = string.Empty });
                }

                //se siamo nel caso passivo documenti senza metadato
                if (passiveNoMetadatoEnable)
                {
                    foreach (var folderIN in foldersIn.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.In_PassiveNoMetadato))))
                        nodeInfoRegistration.FoldersIn.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderIN.type), ClientFolder = folderIN.clientFolder, StandardFolder = string.Empty });
                }

                //se siamo nel caso invio/ricezione SDI intermedio
                if (invioRicezioneSdiIntermedioEnable)
                {
                    // The intermediate flow mirrors the standard one with its own types and also
                    // keeps StandardFolder.
                    foreach (var folderIN in foldersIn.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.In_InterStandard))))
                        nodeInfoRegistration.FoldersIn.Add(new LinkedFolders() { Type = TypeFolder.In_InterStandard, ClientFolder = folderIN.clientFolder, StandardFolder = folderIN.standardFolder });

                    foreach (var folderOUT in foldersOut.Where(x => x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.Out_ExportInter)) || x.type.Equals(Enum.GetName(typeof(TypeFolder), TypeFolder.Out_NotificationInter))))
                        nodeInfoRegistration.FoldersOut.Add(new LinkedFolders() { Type = ConvertStringToTypeFolder(folderOUT.type), ClientFolder = folderOUT.clientFolder, StandardFolder = folderOUT.standardFolder });
                }

                // Overwrites the whole file at the path recorded by LoadNodeInfoRegistration.
                // Fields other than the folder lists come from the file as it was read.
                File.WriteAllText(nodeInfoRegistration.FileName, JsonConvert.SerializeObject(nodeInfoRegistration, Formatting.Indented));
            }
            catch (Exception ex)
            {
                result = false;

                // The returned text is what both Serilog and the event aggregator receive, so the
                // two logs carry the same error description.
                msg = ExceptionFormatter.LogException(ex, string.Format("Impossible Save In/Out Folders \"{0}\"", configPath));
                Log.Error(msg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                {
                    Type = TypeMessage.Error,
                    Message = msg,
                    Date = DateTime.Now
                });
            }

            return result;
        }

        /// <summary>
        /// Converte la stringa TypeFolder relativo al nostro Enum
        /// </summary>
        /// <param name="sTypeFolder">TypeFolder come stringa</param>
        /// <returns>TypeFolder come enum</returns>
        private static TypeFolder ConvertStringToTypeFolder(string sTypeFolder)
        {
            // Accepts full enum member names and short aliases. For example, "Export" and
            // "Out_Export" both give Out_Export, and "NoneInter" gives In_InterStandard. From
            // SaveInOutFolders it only receives full names, because the filters there match member
            // names exactly.
            switch (sTypeFolder)
            {
                case "None":
                case "In_Standard":
                    return TypeFolder.In_Standard;

                case "Export":
                case "Out_Export":
                    return TypeFolder.Out_Export;

                case "Notification":
                case "Out_Notification":
                    return TypeFolder.Out_Notification;

                case "In_NoSdi":
                    return TypeFolder.In_NoSdi;

                case "In_PassiveCassettoFiscale":
                    return TypeFolder.In_PassiveCassettoFiscale;

                case "In_OrdiniNsoCassettoFiscale":
                    return TypeFolder.In_OrdiniNsoCassettoFiscale;

                case "In_ErpPack":
                    return TypeFolder.In_ErpPack;

                case "ErpPackNotification":
                    return TypeFolder.ErpPackNotification;

                case "ErpPackConservation":
                    return TypeFolder.ErpPackConservation;

                case "In_Analogici":
                    return TypeFolder.In_Analogici;

                case "In_PassiveNoMetadato":
                    return TypeFolder.In_PassiveNoMetadato;

                case "NoneInter":
                case "In_InterStandard":
                    return TypeFolder.In_InterStandard;

                case "ExportInter":
                case "Out_ExportInter":
                    return TypeFolder.Out_ExportInter;

                case "NotificationInter":
                case "Out_NotificationInter":
                    return TypeFolder.Out_NotificationInter;
            }

            // Unknown or unlisted strings fall back to In_Standard, for example "xyz" gives
            // In_Standard.
            return TypeFolder.In_Standard;
        }

        /// <summary>
        /// Salvataggio del Guid e Name
        /// </summary>
        /// <param name="configPath">cartella dove risiede il file di configurazione</param>
        /// <param name="nodeGuid">Guid del nodo</param>
        /// <param name="nodeName">Nome del nodo</param>
        public static void SaveNodeGuidName(string configPath, string nodeGuid, string nodeName)
        {
            var msg = string.Format("SaveNodeGuidName \"{0}\"", configPath);
            Serilog.Log.Information(msg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
            {
                Type = TypeMessage.Information,
                Message = msg,
                Date = DateTime.Now
            });

            try
            {
                NodeInfoRegistrationModel nodeInfoRegistration = LoadNodeInfoRegistration(configPath);
                // Only the GUID and name change. Folders, license and VAT number are kept from the
                // file as read.
                nodeInfoRegistration.NodeGuid = nodeGuid;
                nodeInfoRegistration.NodeName = nodeName;
                File.WriteAllText(nodeInfoRegistration.FileName, JsonConvert.SerializeObject(nodeInfoRegistration, Formatting.Indented));
            }
            catch (Exception ex)
            {
                // Unlike SaveInOutFolders, failure is only logged. The caller gets no indication
                // that the file was not written.
                msg = ExceptionFormatter.LogException(ex, string.Format("Unable save node Guid/Name \"{0}\"", configPath));
                Log.Error(msg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                {
                    Type = TypeMessage.Error,
                    Message = msg,
                    Date = DateTime.Now
                });
            }
        }

        /// <summary>
        /// Salvataggio della Partita Iva
        /// </summary>
        /// <param name="configPath">cartella dove risiede il file di configurazione</param>
        /// <param name="pIva">Partita Iva</param>
        public static void SavePartitaIva(string configPath, string pIva)
        {
            var msg = string.Format("SavePartitaIva \"{0}\"", configPath);
            Serilog.Log.Information(msg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
            {
                Type = TypeMessage.Information,
                Message = msg,
                Date = DateTime.Now
            });

            try
            {
                NodeInfoRegistrationModel nodeInfoRegistration = LoadNodeInfoRegistration(configPath);
                // Only PartitaIva changes. The rest of the model is rewritten as it was read.
                nodeInfoRegistration.PartitaIva = pIva;
                File.WriteAllText(nodeInfoRegistration.FileName, JsonConvert.SerializeObject(nodeInfoRegistration, Formatting.Indented));
            }
            catch (Exception ex)
            {
                // A failure is only logged. Nothing tells the caller the VAT number was not saved.
                msg = ExceptionFormatter.LogException(ex, string.Format("Unable save partita iva \"{0}\"", configPath));
                Log.Error(msg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                {
                    Type = TypeMessage.Error,
                    Message = msg,
                    Date = DateTime.Now
                });
            }
        }

        /// <summary>
        /// Salvataggio della licenza
        /// </summary>
        /// <param name="configPath">cartella dove risiede il file di configurazione</param>
        /// <param name="nodeLicense">Licenza del nodo</param>
        public static void SaveNodeLicense(string configPath, string nodeLicense)
        {
            var msg = string.Format("SaveNodeLicense \"{0}\"", configPath);
            Serilog.Log.Information(msg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
            {
                Type = TypeMessage.Information,
                Message = msg,
                Date = DateTime.Now
            });

            try
            {
                NodeInfoRegistrationModel nodeInfoRegistration = LoadNodeInfoRegistration(configPath);
                // Only NodeLicense changes. Other registration data is preserved by the
                // load-modify-write sequence.
                nodeInfoRegistration.NodeLicense = nodeLicense;
                File.WriteAllText(nodeInfoRegistration.FileName, JsonConvert.SerializeObject(nodeInfoRegistration, Formatting.Indented));
            }
            catch (Exception ex)
            {
                // As with the other single-field saves, an exception is logged to both sinks and
                // swallowed.
                msg = ExceptionFormatter.LogException(ex, string.Format("Unable save license node \"{0}\"", configPath));
                Log.Error(msg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                {
                    Type = TypeMessage.Error,
                    Message = msg,
                    Date = DateTime.Now
                });
            }
        }
    }
}
