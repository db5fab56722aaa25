/*
 * Checks that each invoice in the context's "FileNames" belongs to the sending node by matching
 * its partita IVA and codice fiscale against the node licence. FireAction first caches the node
 * registration and API connection data in static fields, then posts credentials for a bearer token
 * and uses that token to fetch the licence's client info into the static PartitaIvaNodo and
 * CodiceFiscaleNodo. Process then runs Validate. Validate sorts files into a KO list and a kept
 * list, and writes the kept list back to the context. Any KO files are zipped into KoFolder and
 * reported through a notification. FireAction must run before Validate, because Validate reads the
 * static node values it sets.
 */
using Velderen.Common.Logging;
using Velderen.Communications;
using Velderen.Communications.Directory;
using Velderen.Communications.Helpers;
using Velderen.LORVENIA.Common.Dto;
using Velderen.LORVENIA.Common.Helpers;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Velderen.LORVENIA.Common.Models;
using InvoiceVelderen;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "FeDrarimexCheckVATNumberAction", Name = "Controlla la corrispondenza di partita iva e codice fiscale tra il nodo che invia una fattura e la fattura.")]
    public class FeDrarimexCheckVATNumberAction : IActionHandler
    {
        /// <summary>
        /// Rebuilt on every Validate call; Process reads it right after, so Validate must run
        /// before it is used.
        /// </summary>
        List<String> listInvoiceKO;
        public ActionContext context;
        /// <summary>
        /// Static, so it is shared by every instance and overwritten by each FireAction; Validate
        /// compares invoices against it and CodiceFiscaleNodo.
        /// </summary>
        public static string PartitaIvaNodo;
        public static string CodiceFiscaleNodo;
        [ActionProperty]
        public String KoFolder { get; set; }
        /// <summary>
        /// Loaded on the first FireAction and then kept for the life of the process; nothing in
        /// this class refreshes it. DtoObApiConnectionData below works the same way.
        /// </summary>
        public static NodeInfoRegistration NodeInfoRegistration;
        public static DtoObApiConnectionData DtoObApiConnectionData;
        internal IDirectoryProxy directoryProxy;
        /// <summary>
        /// Needs NodeInfoRegistration loaded and at least one Out_Notification entry in FoldersOut;
        /// with none, FirstOrDefault yields null and reading ClientFolder throws.
        /// </summary>
        static string OutFolderNotification => NodeInfoRegistration.FoldersOut.FirstOrDefault(f => f.Type == FeFolderType.Out_Notification).ClientFolder;

        public FeDrarimexCheckVATNumberAction()
        {
            directoryProxy = new DirectoryProxy();
        }

        public void FireAction(ActionContext context)
        {
            var files = (string[])context.Properties["FileNames"];
            if ((files == null) || (files.Length == 0))
                throw new Exception("No input files specified. No Check VATNumber performed.");

            if (NodeInfoRegistration == null)
                NodeInfoRegistration = RuntimeService.GetNodeInfoRegistration();

            if (DtoObApiConnectionData == null)
                DtoObApiConnectionData = GetDirectoryConnectionData(@"ObApiConnectionConfig");

            // UrlWebApi is the base for the client-info GET, while ServerTokenUriPath must be a
            // complete absolute URI for the token POST.
            string urlWebApi = DtoObApiConnectionData.UrlWebApi;
            string serverTokenUriPath = DtoObApiConnectionData.ServerTokenUriPath;

            // ClientId is sent as ClientName and Scope as ApiName.
            TokenRequestModel requestTokenData = new TokenRequestModel()
            {
                Username = DtoObApiConnectionData.Username,
                Password = DtoObApiConnectionData.Password,
                ClientSecret = DtoObApiConnectionData.ClientSecret,
                ClientName = DtoObApiConnectionData.ClientId,
                ApiName = DtoObApiConnectionData.Scope
            };
            // Blocks on the async call. SendGetAccessTokenAsync catches its own exceptions, so a
            // failed request or a non-200 reply both arrive here as ok == false.
            var (ok,Token) = AsyncHelper.RunSync(() => SendGetAccessTokenAsync(serverTokenUriPath, requestTokenData));
            if (!ok)
                throw new Exception(@"Errore get access token. Check VAT Number can't be perform.");

            // Not wrapped in try: a non-OK reply makes GetPartitaIvaCodiceFiscaleByLicenseCode
            // throw, and that exception leaves FireAction.
            ClientInfo clientInfo = AsyncHelper.RunSync(() => GetPartitaIvaCodiceFiscaleByLicenseCode(NodeInfoRegistration.NodeLicense, urlWebApi, Token));
            PartitaIvaNodo = clientInfo.PartitaIva;
            CodiceFiscaleNodo = clientInfo.CodiceFiscale;
            // Aborts only when both values are empty. If only one is present, the other stays
            // empty. Validate then rejects any invoice that carries that other value: for example,
            // node codice fiscale "" against invoice "ABC" is unequal, so the invoice goes to KO.
            if (String.IsNullOrEmpty(PartitaIvaNodo) && String.IsNullOrEmpty(CodiceFiscaleNodo))
                throw new Exception($"Partita Iva / Codice Fiscale not found for licence {NodeInfoRegistration.NodeLicense}. Check VAT Number can't be perform.");

            Process(global::Velderen.Communications.Properties.Settings.Default.NodeName, files.ToList(), context);
        }   // FireAction
        internal void Process(string nodeName, List<String> invoicesToCheck, ActionContext context)
        {
            // The context value replaces any configured KoFolder, and dynamic fields are then
            // substituted into it.
            KoFolder = (string)context.Properties["KoFolder"];
            KoFolder = NodeHelper.HandleDynamicFields(KoFolder);

            // Kept so that Validate can write the filtered "FileNames" back into the same context.
            this.context = context;
            Validate(invoicesToCheck);

            // With no KO files, no zip and no notification are produced.
            if (listInvoiceKO.Count > 0)
            {
                // The timestamp goes down to milliseconds, so runs in different milliseconds get
                // distinct zip names. The returned path is what the notification receives.
                string koPackage = ZipMaker.ZipFilesAndThenDeleteSourceFiles(KoFolder, listInvoiceKO, $"invoiceCompliantWithVATNumberKO_{DateTime.Now:yyyyMMdd_HHmmss_fff}.zip");

                NotificationMaker.CreateNotificationFromZipFiles(
                    nodeName,
                    new List<string>() { koPackage },
                    OutFolderNotification,
                    "Partita IVA non conforme alla licenza");
            }

        }   // Process
        internal void Validate(List<String> invoicesToCheck)
        {
            listInvoiceKO = new List<string>();
            List<string> filesToKeep = new List<string>();
            // Assigned only on the non-test path. The catch block continues, so the variable is
            // always set by the time it is read below.
            InvoiceXmlToCheckResult InvoiceXmlToCheckResult;
            Invoice doc = null;
            foreach (var file in invoicesToCheck)
            {
                try
                {
                    doc = InvoiceHelper.ReadInvoice(file);
                    // Test invoices skip both identifier checks and stay in the kept list.
                    if (InvoiceHelper.isCollaudoInvoice(doc))
                    {
                        Logger.WriteInfo("Identificata fattura di collaudo " + Path.GetFileName(file) + ". La validazione non verrà eseguita");
                        filesToKeep.Add(file);
                        continue;
                    }

                    // Any exception while reading or extracting data sends the file to KO without
                    // a log entry.
                    InvoiceXmlToCheckResult = InvoiceHelper.ReadMinimalDataFromInvoice(doc);
                }
                catch (Exception)
                {
                    listInvoiceKO.Add(file);
                    continue;
                }

                string invoicePartitaIva, invoiceCodiceFiscale, transmissionMode;
                // Normally the seller's identifiers are checked. When ContoTerzi is set, the
                // buyer's are checked instead, and transmissionMode only changes the log text.
                if (!InvoiceXmlToCheckResult.ContoTerzi)
                {
                    invoicePartitaIva = InvoiceXmlToCheckResult.CedentePrestatorePIva;
                    invoiceCodiceFiscale = InvoiceXmlToCheckResult.CedentePrestatoreCodiceFiscale;
                    transmissionMode = "attiva";
                }
                else
                {
                    invoicePartitaIva = InvoiceXmlToCheckResult.CessionarioCommittentePIva;
                    invoiceCodiceFiscale = InvoiceXmlToCheckResult.CessionarioCommittenteCodiceFiscale;
                    transmissionMode = "conto terzi";
                }

                // An empty invoice value skips that check, so an invoice with neither identifier
                // is kept.
                if (!String.IsNullOrEmpty(invoicePartitaIva))
                {
                    // The VAT number is checked before the fiscal code. Each mismatch continues
                    // the loop, so a file is added to KO at most once.
                    if (!AreCaseInsensitiveEqual(invoicePartitaIva, FeDrarimexCheckVATNumberAction.PartitaIvaNodo))
                    {
                        listInvoiceKO.Add(file);
                        Logger.WriteError("Fattura " + transmissionMode + " " + file + " non validata per partita iva (Fattura: " + invoicePartitaIva + " - Nodo " + FeDrarimexCheckVATNumberAction.PartitaIvaNodo);
                        continue;
                    }
                }
                if (!String.IsNullOrEmpty(invoiceCodiceFiscale))
                {
                    if (!AreCaseInsensitiveEqual(invoiceCodiceFiscale, FeDrarimexCheckVATNumberAction.CodiceFiscaleNodo))
                    {
                        listInvoiceKO.Add(file);
                        Logger.WriteError("Fattura " + transmissionMode + " " + file + " non validata per codice fiscale (Fattura: " + invoiceCodiceFiscale + " - Nodo " + FeDrarimexCheckVATNumberAction.CodiceFiscaleNodo);
                        continue;
                    }
                }

                filesToKeep.Add(file);
            }

            // Downstream actions see only test invoices and invoices that matched. KO files drop
            // out of the chain.
            context.Properties["FileNames"] = filesToKeep.ToArray();

        }   // Validate

        /// <summary>
        /// Ordinal, case-insensitive comparison: "it01" equals "IT01", null equals null, but null
        /// does not equal "".
        /// </summary>
        static bool AreCaseInsensitiveEqual(string valInvoice, string valNode)
        {
            return String.Equals(valInvoice, valNode, StringComparison.OrdinalIgnoreCase);
        }

        private async Task<ClientInfo> GetPartitaIvaCodiceFiscaleByLicenseCode(string nodeLicense, string urlWebApi, string token)
        {
            // The licence code is inserted into the query string as is.
            var completeUrl = string.Format(@"{0}/api/Administrative/NodeLicense/ClientInfo?licenseCode={1}", urlWebApi, nodeLicense);
            Uri uri = new Uri(completeUrl);

            Logger.WriteInfo($"GetPartitaIvaCodiceFiscaleByLicenseCode: {completeUrl}.");
            // GetURIAsync returns an empty body on failure, so the exception message carries no
            // response text in that case.
            var (response, responseCode) = await GetURIAsync(uri, token);
            if (responseCode != HttpStatusCode.OK)
                throw new Exception($"GetPartitaIvaCodiceFiscaleByLicenseCode failed: {response}");

            var info = JsonConvert.DeserializeObject<ClientInfo>(response);
            return info;
        }

        private DtoObApiConnectionData GetDirectoryConnectionData(string paramCode)
        {
            // The directory parameter's Value is expected to be a JSON serialization of
            // DtoObApiConnectionData.
            var dtoParameter = directoryProxy.GetParameter(paramCode);
            return DtoObApiConnectionDataStringToObject(dtoParameter.Value);
        }
        internal static DtoObApiConnectionData DtoObApiConnectionDataStringToObject(string paramValue)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DtoObApiConnectionData>(paramValue);
        }

        /// <summary>
        /// Returns (true, token) only on HTTP 200. Any other status returns false with whatever
        /// body PostURIAsync read. For example, a 201 counts as success there, so its body is
        /// returned with false. An exception yields (false, "").
        /// </summary>
        public async Task<(bool, string)> SendGetAccessTokenAsync(string completeServerUriPath,TokenRequestModel requestTokenData)
        {
            string message = string.Empty;
            bool isOkRequest = true;
            (string, HttpStatusCode) result = default((string, HttpStatusCode));
            try
            {
                string json = JsonConvert.SerializeObject(requestTokenData);
                var content = new StringContent(json, Encoding.UTF8, @"application/json");
                Uri uri = new Uri(completeServerUriPath);

                message = String.Format(@"Send GetAccessToken Request: {0}", uri.ToString());
                Logger.WriteInfo(message);

                result = await PostURIAsync(uri, content);
                if (result.Item2 != HttpStatusCode.OK)
                {
                    isOkRequest = false;
                    message = String.Format("Response GetAccessToken Token not valid for \"{0}\"", requestTokenData.Username);
                    Logger.WriteError(message);
                }
                else
                {
                    message = String.Format(@"Response GetAccessToken Request: {0}", result.Item2);
                    Logger.WriteInfo(message);

                    // The token is taken from the response's "token" field.
                    TokenResponseModel tokenResponse = JsonConvert.DeserializeObject<TokenResponseModel>(result.Item1);
                    return (isOkRequest, tokenResponse.token);
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionFormatter.LogException(ex, "Impossible Send GetAccessToken Request");
                Logger.WriteError(msg);
                isOkRequest = false;
                result.Item1 = string.Empty;
            }

            return (isOkRequest, result.Item1);
        }
        /// <summary>
        /// Creates and disposes its own HttpClient for each call, and adds a Bearer header only for
        /// a non-empty token. On a non-success status it logs the code, reason and body, then
        /// returns an empty string with that status.
        /// </summary>
        public async Task<(string, HttpStatusCode)> GetURIAsync(Uri uri, string token = null)
        {
            string response = string.Empty;
            HttpResponseMessage result = null;

            using (HttpClient client = new HttpClient())
            {
                if (!string.IsNullOrEmpty(token))
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", token);

                result = await client.GetAsync(uri);

                if (result.IsSuccessStatusCode)
                {
                    response = await result.Content.ReadAsStringAsync();
                }
                else
                {
                    // The error body is read synchronously via .Result inside the async method.
                    var msg = String.Format("statuscode={0} reason={1}({2})", (int)result.StatusCode, result.ReasonPhrase, result.Content.ReadAsStringAsync().Result);
                    Logger.WriteError(msg);
                }
            }
            // The status is read after the client is disposed; the response object itself stays
            // usable.
            return (response, result.StatusCode);
        }
        /// <summary>
        /// Same pattern as GetURIAsync but for POST. Its only caller in this class,
        /// SendGetAccessTokenAsync, passes no token.
        /// </summary>
        private async Task<(string, HttpStatusCode)> PostURIAsync(Uri uri, HttpContent content, string token = null)
        {
            string response = string.Empty;
            HttpResponseMessage result;
            using (HttpClient client = new HttpClient())
            {
                if (!string.IsNullOrEmpty(token))
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", token);

                result = await client.PostAsync(uri, content);

                if (result.IsSuccessStatusCode)
                {
                    response = await result.Content.ReadAsStringAsync();
                }
                else
                {
                    var msg = String.Format("statuscode={0} reason={1}({2})", (int)result.StatusCode, result.ReasonPhrase, result.Content.ReadAsStringAsync().Result);
                    Logger.WriteError(msg);
                }
            }
            return (response, result.StatusCode);
        }


    }   // class
}   // namespace
