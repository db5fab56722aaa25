/*
 * Filters the context's "FileNames" down to the .xml files that an InvoiceReader can parse.
 * Non-xml and unparseable files are zipped into KoFolder and reported with a notification.
 * Validate replaces "FileNames" with the passing files, so later actions only see those. When the
 * list is null or empty, nothing runs and the context is left untouched.
 */
using Velderen.Common.Collections;
using Velderen.Common.Logging;
using Velderen.Communications.Helpers;
using Velderen.LORVENIA.Common.Helpers;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using InvoiceVelderen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velderen.Common.FileSystem;
using Velderen.LORVENIA.Common.Models;
using Velderen.Communications.Properties;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "FeDrarimexInvoiceValidateAction", 
        Name = "Effettua la validazione di una fattura xml.")]

    public class FeDrarimexInvoiceValidateAction : IActionHandler
    {
        public static NodeInfoRegistration NodeInfoRegistration;
        public ActionContext context;
        [ActionProperty]
        public String KoFolder { get; set; }

        List<String> listInvoiceValidateOK;
        List<String> listInvoiceValidateKO;
        bool existsInvoiceNotXml;
        /// <summary>
        /// Requires NodeInfoRegistration to contain an Out_Notification entry in FoldersOut,
        /// otherwise reading ClientFolder throws.
        /// </summary>
        static string OutFolderNotification => NodeInfoRegistration.FoldersOut.FirstOrDefault(f => f.Type == FeFolderType.Out_Notification).ClientFolder;

        public void FireAction(ActionContext context)
        {
            // Reset on every firing; Validate sets it when it meets a non-xml file.
            existsInvoiceNotXml = false;

            if (NodeInfoRegistration == null)
                NodeInfoRegistration = RuntimeService.GetNodeInfoRegistration();

            // With no input files, Process is skipped, so KoFolder is neither read nor created.
            if (context.Properties["FileNames"] != null && ((string[])context.Properties["FileNames"]).Length > 0)
            {
                string[] files = (string[])context.Properties["FileNames"];

                Process(Settings.Default.NodeName, files, context);
            }
        }
        internal void Process(string nodeName, string[] files, ActionContext context)
        {
            KoFolder = (string)context.Properties["KoFolder"];
            KoFolder = NodeHelper.HandleDynamicFields(KoFolder);

            // Created before Validate, so the KO zip has a target folder.
            if (!Directory.Exists(KoFolder))
            {
                Directory.CreateDirectory(KoFolder);
            }

            Validate(files, context);

            // Only reached when at least one file failed; the KO files go into one timestamped
            // zip.
            if (listInvoiceValidateKO.Count > 0)
            {
                string koPackage = ZipMaker.ZipFilesAndThenDeleteSourceFiles(KoFolder, listInvoiceValidateKO, $"invoiceValidateKO_{DateTime.Now:yyyyMMdd_HHmmss_fff}.zip");

                NotificationMaker.CreateNotificationFromZipFiles(
                    nodeName,
                    new List<string>() { koPackage },
                    OutFolderNotification,
                    "Partita IVA non conforme alla licenza");
            }
        }   // Process
        internal void Validate(string[] files, ActionContext context)
        {
            listInvoiceValidateOK = new List<string>();
            listInvoiceValidateKO = new List<string>();

            foreach (var file in files)
            {
                // The extension comparison ignores case, so "a.XML" is parsed. A name such as
                // "a.xml.p7m" has the extension ".p7m" and goes straight to KO.
                if (Path.GetExtension(file).Equals(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    bool ok = ValidateInvoceXmlFile(file);
                    if (ok)
                        listInvoiceValidateOK.Add(file);
                    else
                        listInvoiceValidateKO.Add(file);
                }
                else
                {
                    existsInvoiceNotXml = true;
                    listInvoiceValidateKO.Add(file);
                }
            }

            // Only the files that passed continue down the action chain.
            context.Properties["FileNames"] = listInvoiceValidateOK.ToArray();

        }   // Validate

        /// <summary>
        /// A file is valid exactly when reading raises no exception; the parsed model is not
        /// checked beyond the fallback test below.
        /// </summary>
        internal bool ValidateInvoceXmlFile(string filePath)
        {
            try
            {
                var reader = new InvoiceReader();

                var model = reader.Read(filePath);
                // An empty seller VAT code triggers a second read with ReadFSM10, whose exceptions
                // also mean failure. A missing header or seller node throws here as well and is
                // caught as a failure.
                if (String.IsNullOrEmpty(model.Header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodiceTrim))
                {
                    // Provo FM
                    model = reader.ReadFSM10(filePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The warning includes the full exception text.
                string msg = $"La fattura {filePath} non ha superato la validazione\r\n{ex}, ";
                Logger.WriteWarning(msg);
                return false;
            }
        }   // ValidateInvoceXmlFile

    }
}   // namespace
