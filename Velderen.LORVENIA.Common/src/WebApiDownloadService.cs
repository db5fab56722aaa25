/*
 * Polls a web API on a timer for files queued for the configured node, downloads each one into its
 * upload directory and reports the outcome back to the server. Configure must run with a node
 * before Instance is first read, because the lazily built constructor throws otherwise. Start arms
 * the timer and Stop disarms it. Each tick disables the timer, refreshes the shared token, fetches
 * a list of entry ids and drains it in parallel batches, then re-arms the timer unless stopped.
 * Per entry it fetches metadata, then bytes, saves them according to the file action and posts
 * Complete, or on failure posts Erroneus and fires an error event.
 */
using Velderen.Common.FileSystem;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.Communications;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Velderen.Communications.Properties;
using static Velderen.Communications.WebApiTools;
using System.Text.RegularExpressions;

namespace Velderen.LORVENIA.Common
{
    /// <summary>
    /// WebApi Download Service.
    /// </summary>
    public class WebApiDownloadService : IWebApiDownloadService
    {
        /// <summary>
        /// Set once by Configure and read by the constructor, the error logs and the timer state;
        /// its Id selects which marked files are listed.
        /// </summary>
        private static Node currentNode = null;
        /// <summary>
        /// Evaluated once when the type initializes: true when the node password contains at least
        /// one non-whitespace character.
        /// </summary>
        public static bool IsNodeRegistered = !string.IsNullOrEmpty(Regex.Replace(Settings.Default.NodePassword, @"[\t\n\r\s]", ""));
        /// <summary>
        /// Lazy defers construction until Instance is first read, so Configure has to be called
        /// first; with a factory in the default thread-safe mode, an exception thrown by the
        /// constructor is cached and rethrown on later reads.
        /// </summary>
        private static readonly Lazy<WebApiDownloadService> lazy =
            new Lazy<WebApiDownloadService>(() => new WebApiDownloadService());
        /// <summary>
        /// Check if the service is configured correctly.
        /// </summary >
        /// <returns>True if is configured.</returns >
        public static bool IsConfigured()
        {
            return currentNode != null;
        }
        /// <summary >
        /// Configure the service.
        /// </summary >
        /// <param name = "node" > In node.</param >
        public static void Configure(Node node)
        {
            // Null is rejected and a second call throws, so the node cannot be replaced once set.
            if (node == null) throw new Exception("Current Node is NULL!");
            if (currentNode != null)
                throw new Exception("Class can be configured only once.");
            currentNode = node;
        }
       
        /// <summary>
        /// Get the single instance of the WebApiDownloadService class.
        /// </summary>
        public static WebApiDownloadService Instance
        {
            get { return lazy.Value; }
        }
        /// <summary>
        /// Captured when the singleton is built and reported by GetServiceInfo.
        /// </summary>
        private readonly DateTime startTime = DateTime.Now;
        /// <summary>
        /// Milliseconds, used as both due time and period whenever the timer is re-armed.
        /// </summary>
        private int timeout = 0;

        private string urlAuthority = "";
        private string urlWebApi = "";
        /// <summary>
        /// Bounds both the size of each parallel batch and its MaxDegreeOfParallelism.
        /// </summary>
        private int maxConcurrentDownloads = 0;
        private int maxGettingFiles = 0;
        /// <summary>
        /// Shared by every parallel download in a pass; only GetToken replaces it, at the start of
        /// each pass.
        /// </summary>
        TokenInfo currentTokenInfo = null;
        /// <summary>
        /// Set for the duration of a pass so an overlapping tick returns immediately.
        /// </summary>
        private bool isProcessing = false;
        /// <summary>
        /// Written under the timer lock by Start and Stop and read under it when a pass re-arms the
        /// timer.
        /// </summary>
        private bool stopped = false;

        
        /// <summary>
        /// The timer is created disarmed, so nothing polls until Start is called.
        /// </summary>
        private WebApiDownloadService()
        {
            if (currentNode==null) throw new Exception("Call Configure before using this object.");
            InitializeConfiguration();
            InitializeService();
        }

        private void InitializeService()
        {
            TimerCallback timerCallback = new TimerCallback(CheckAndDownloadFilesForWebApiProtocol);
            // The node is passed as timer state; due time and period are both Infinite, so the
            // callback never fires before Start.
            timerForWebApiProtocol = new Timer(timerCallback, currentNode, Timeout.Infinite, Timeout.Infinite);
        }
        private void InitializeConfiguration()
        {
            urlAuthority = Settings.Default.AuthorityIdentityServerUrl;
            urlWebApi = Settings.Default.WebApiProtocolServerUrl;
            timeout = Settings.Default.WebApiProtocolTimeoutMillisec;
            maxConcurrentDownloads = Settings.Default.WebApiProtocolMaxConcurrentDownloads;
            maxGettingFiles = Settings.Default.WebApiProtocolMaxGettingFiles;
        }
        private void GetToken()
        {
            try
            {
                // A new token is requested only when none is held or the held access token has
                // expired; otherwise it is reused.
                if (currentTokenInfo == null || WebApiTools.IsTokenExpired(currentTokenInfo.Access_Token))
                {
                    Logger.WriteInfo("Get new token");
                    currentTokenInfo = GetTokenInfo(
                        TypeToken.Download,
                        Settings.Default.AuthorityIdentityServerUrl,
                        "",
                        ""
                    );
                }
            }
            catch (Exception e)
            {
                // On failure currentTokenInfo keeps whatever value it had, so the caller's null
                // check only stops a pass when no token was ever obtained.
                Logger.WriteError("Unable to GetTokenInfo ({0}) for nodeId file {1} err={2}", urlAuthority, currentNode.Id, e);
            }
        }
        private void CheckAndDownloadFilesForWebApiProtocol(Object stateInfo)
        {
            if (isProcessing)
                return;

            // A blank node password ends the tick before isProcessing is set or the timer is
            // touched, so the timer keeps firing on its current schedule.
            if (string.IsNullOrEmpty(Regex.Replace(Settings.Default.NodePassword, @"[\t\n\r\s]", ""))) return;


            isProcessing = true;

            Node currentNode = (Node)stateInfo;

            // The timer is disabled while a pass runs so ticks do not pile up; the finally block
            // re-arms it.
            timerForWebApiProtocol.Change(Timeout.Infinite, Timeout.Infinite);

            Logger.WriteInfo("Starting checking files to download from WebApi.");
            try
            {
                // check token
                GetToken();
                // Returning here still runs the finally block, which re-arms the timer.
                if (currentTokenInfo == null)
                    return;

                // Get marked files
                ConcurrentStack<string> entryIdList = GetMarkedFiles(urlWebApi, currentNode.Id, maxGettingFiles, currentTokenInfo.Access_Token);
                // Null means the list request failed and was already logged.
                if (entryIdList == null)
                    return;

                // The list is fetched once per pass and drained in batches of at most
                // maxConcurrentDownloads; for example 7 entries with a maximum of 3 run as batches
                // of 3, 3 and 1.
                while (entryIdList.Count > 0)
                {
                    // Download concurrently from WebApi 
                    Parallel.For(
                        0,
                        Math.Min(entryIdList.Count, maxConcurrentDownloads),
                        new ParallelOptions { MaxDegreeOfParallelism = maxConcurrentDownloads },
                        index =>
                        {
                            string entryId;
                            // A failed pop just skips that iteration; the outer while re-checks
                            // the count.
                            if (!entryIdList.TryPop(out entryId))
                                return;

                            ExecuteDownload(entryId);
                        }
                    );
                }

                Logger.WriteInfo("Stop checking files to download from WebApi.");
            }
            finally
            {
                // Cleared before re-arming so the next tick can start a new pass.
                isProcessing = false;
                // Shares the lock with Start and Stop, so a concurrent Stop cannot be undone by
                // this re-arm.
                lock (timerForWebApiProtocol)
                {
                    if (!stopped)
                        timerForWebApiProtocol.Change(timeout, timeout);
                }
            }
        }
        /// <summary>
        /// Execute download of a single file
        /// </summary>
        /// <param name="entryId">the entry id of the file</param>
        private void ExecuteDownload(string entryId)
        {
            // Built before the try so the catch block can log it and derive the error event from
            // it.
            CommunicationEvent communicationEvent = PrepareEvent(entryId);
            try
            {
                // Benchmark Send Action Begin
                InstrumentationUtils.FireManagementInstrumentation(communicationEvent);

                //  download
                BackgroundDownload(urlWebApi, entryId, currentTokenInfo.Access_Token);

                // Reached whenever BackgroundDownload returns without throwing, including its
                // early returns for null metadata or null data.
                CompleteFile(urlWebApi, entryId, currentTokenInfo.Access_Token);

                // Benchmark Send Action End
                InstrumentationUtils.FireManagementInstrumentation(communicationEvent);
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, otherwise the exception itself.
                Logger.WriteError(
                    ex.InnerException == null ? ex : ex.InnerException,
                    "Error downloading file [{1}] from [{2}]",
                    communicationEvent.CommDirection,
                    communicationEvent.Filename,
                    communicationEvent.Sender);

                // The nested try keeps a failure while reporting the error from escaping into
                // Parallel.For; only the original exception is logged.
                try
                {
                    ErroneusFile(urlWebApi, entryId, currentTokenInfo.Access_Token);

                    // Tell that is not possible download the file.
                    CommunicationErrorEvent communicationErrorEvent = PrepareErrorEvent(communicationEvent, ex);
                    InstrumentationUtils.FireManagementInstrumentation(communicationErrorEvent);
                }
                catch (Exception)
                {
                    Logger.WriteError("Error", ex);
                }
            }
        }
        /// <summary>
        /// Metadata is fetched before the bytes, so a missing metadata record avoids downloading
        /// the content.
        /// </summary>
        private void BackgroundDownload(string url, string entryId, string token)
        {
            Logger.WriteInfo("Starting download " + entryId + ".");
            // Get information
            DicomQueueDTO fileInfo = GetSingleMarkedFile(url, entryId, token);
            if (fileInfo == null)
            {
                Logger.WriteWarning("No download " + entryId + ": info are null.");
                return;
            }
            // Get data
            byte[] data = DownloadMarkedFile(url, entryId, token);
            if (data == null)
            {
                Logger.WriteWarning("No download " + entryId + ": data is null.");
                return;
            }

            // Reached only when both metadata and data are non-null.
            HandleFile(fileInfo, data);
        }

        // Save in temporary file and perform actions.
        private void HandleFile(DicomQueueDTO fileInfo, byte[] data)
        {
            Logger.WriteInfo(string.Format("Saving {0} on disk.", fileInfo.FileId));

            // CreateDirectory also creates any missing parent directories.
            string pathDirectoryUpload = fileInfo.UploadPath;
            if (!Directory.Exists(pathDirectoryUpload))
                Directory.CreateDirectory(pathDirectoryUpload);


            // destFileName keeps the server's name while fileName may be rewritten; both are
            // confined to the upload path by CombineWithinDirectory.
            string destFileName = fileInfo.FileName;
            string fileName = fileInfo.FileName;


            fileName = GenerateFileNameByFileAction(fileName, fileInfo);
            string localTarget = CombineWithinDirectory(pathDirectoryUpload, fileName);
            string destTarget = CombineWithinDirectory(pathDirectoryUpload, destFileName);
            // Reading FileAction.Value throws when the server sent no file action.
            var fa = (FileAction)Enum.ToObject(typeof(FileAction), fileInfo.FileAction.Value);

            // With SkipTempExtension the name was left unchanged, so appended data goes straight
            // onto the final file; FileMode.Append creates it if missing.
            if (fileInfo.SkipTempExtension.Value && fa == FileAction.Append)
            {
                Logger.WriteInfo("Append in " + localTarget + ".");
                AppendAllBytes(localTarget, data);
            }
            else
            {
                Logger.WriteInfo("Saving in  " + localTarget + ".");
                // Overwrites any file at localTarget; for Append this is the temporary name
                // produced by GenerateFileNameByFileAction.
                File.WriteAllBytes(localTarget, data);

                if (fa == FileAction.Append)
                {
                    if (File.Exists(destTarget))
                    {
                        // The temporary file is passed to FileSystemHelper.AppendToFile with the
                        // destination and then deleted.
                        FileSystemHelper.AppendToFile(localTarget, destTarget);
                        File.Delete(localTarget); // to remove temp file
                        Logger.WriteInfo("Saving in append " + destTarget);
                    }
                    else
                    {
                        // With no existing destination, the temporary file is simply renamed into
                        // place.
                        File.Move(localTarget, destTarget);
                    }
                }
            }
        }
        private static string CombineWithinDirectory(string baseDirectory, string relativePath)
        {
            string combined = Path.Combine(baseDirectory, relativePath);
            string baseFull = Path.GetFullPath(baseDirectory);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(combined);
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new IOException("File name '" + relativePath + "' resolves outside of upload path '" + baseDirectory + "'.");
            return combined;
        }
        static void AppendAllBytes(string destinationPath, byte[] data)
        {
            using (var stream = new FileStream(destinationPath, FileMode.Append, FileAccess.Write))
            {
                stream.Write(data, 0, data.Length);
            }
        }
        /// <summary>
        /// Generate the destination file name according to the file action.
        /// </summary>
        string GenerateFileNameByFileAction(string fileName, DicomQueueDTO fileInfo)
        {


            FileAction fa = (FileAction)Enum.ToObject(typeof(FileAction), fileInfo.FileAction.Value);
            
            
            string info = "GenerateFileNameByFileAction \n" +
                $"   fileName={fileName}\n" + 
                $"   fileActions=(\n" + 
                $"      uploadpath={fileInfo.UploadPath}" +
                $"\n      skittempextension={fileInfo.SkipTempExtension.Value}" +
                $"\n      preprocess={fileInfo.PreProcess.Value}" +
                $"\n      filenamepattern={fileInfo.FileNamePattern}" +
                $"\n      renamepattern={fileInfo.RenamePattern}" +
                $"\n      fileNameTempGuidShort={fileInfo.FileNameTempGuidShort}" +
                $"\n      fileaction={fa.ToString()})";
            
            // uploadpath + skipTempExtension + preprocess + operation + pattern

                Logger.WriteInfo(info);
            // Every rename rule below applies only when SkipTempExtension is false; otherwise the
            // server's name is returned unchanged.
            if (fileInfo.SkipTempExtension.Value == false)
            {
                if (fileInfo.PreProcess.Value)
                {
                    // Pattern-based renaming needs both patterns; an empty result from
                    // ComputeFileNameOnPattern keeps the previous name.
                    if (!string.IsNullOrEmpty(fileInfo.FileNamePattern) && !string.IsNullOrEmpty(fileInfo.RenamePattern))
                    {
                        var newFileName= FileSystemHelper.ComputeFileNameOnPattern(
                            fileName, fileInfo.FileNamePattern, fileInfo.RenamePattern);

                        if (!string.IsNullOrEmpty(newFileName))
                        {
                            fileName = newFileName;
                        }
                        else
                        {
                            Logger.WriteInfo("--------newfilename is empty");
                        }
                    }
                    else
                    {
                        Logger.WriteWarning(
                            "IsPreprocess is true but FileNamePattern='" + fileInfo.FileNamePattern + "' and/or RenamePattern='" + fileInfo.RenamePattern + "' are not valid!");
                    }
                }

                switch (fa)
                {
                    case FileAction.Rename:
                        // Lists top-level files in UploadPath whose names match the base name with
                        // any extension, e.g. scan.dcm matches scan.dcm and scan.000.
                        var existingFiles = Directory.GetFiles(fileInfo.UploadPath, Path.GetFileNameWithoutExtension(fileName) + ".*", System.IO.SearchOption.TopDirectoryOnly).Select(Path.GetFileName).ToList();
                        info = "files already present";
                        foreach (var e in existingFiles)
                            info += "  \n" + e;
                        Logger.WriteInfo(info);
                        // A new name is computed only when a file with exactly this name already
                        // exists.
                        if (existingFiles.Count > 0 && existingFiles.Exists(f => f == fileName))
                        {
                            var newFileName = ComputeFileNameForRename(existingFiles, fileName);
                            fileName = newFileName;
                        }
                        break;

                    case FileAction.Append:

                        // The temporary name keeps the directory part: a.dcm becomes either the
                        // first 8 GUID characters plus .tmp or a full GUID prefixed to a.dcm.
                        if(fileInfo.FileNameTempGuidShort.Value)
                        {
                            fileName = Path.Combine(Path.GetDirectoryName(fileName), Guid.NewGuid().ToString().Substring(0, 8));
                            fileName +=  ".tmp";
                        }
                        else
                        {
                            fileName = Path.Combine(Path.GetDirectoryName(fileName), Guid.NewGuid().ToString() + Path.GetFileName(fileName));
                        }

                        info = "temp file generated " + fileName; Logger.WriteInfo(info);


                        break;

                    default:
                        break;
                }
            }

            return fileName;
        }
        /// <summary>
        /// Returns the name unchanged when it is not in existingFiles; otherwise tries base plus a
        /// dot plus a zero-padded counter, widening the padding when a width is exhausted. Example:
        /// existing scan.dcm and scan.000, input scan.dcm gives scan.000 (taken) then scan.001,
        /// returned without the original extension or any directory part.
        /// </summary>
        public static string ComputeFileNameForRename(List<string> existingFiles, string destFileName)
        {
            int startSequenceFrom = 0;
            int enrichLenBy = 3;
            string destFileNameOnly = destFileName;
            string destNameTemp = destFileName;

            destFileNameOnly = Path.GetFileNameWithoutExtension(destFileName);


            while (existingFiles.Exists(f => f == destFileName))
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < enrichLenBy; i++)
                    sb.Append('9');
                // end is the largest number of the current width, e.g. 999 for width 3; the
                // counter is not reset when the width grows, so it continues at 1000.
                int end = int.Parse(sb.ToString());
                // exists
                while (existingFiles.Exists(f => f == destFileName) && startSequenceFrom <= end)
                {
                    // Only apply the renumbering if the target file already exists.

                    string number = startSequenceFrom.ToString().PadLeft(enrichLenBy, '0');


                    destNameTemp = destFileNameOnly + "." + number;
                    destFileName = Path.Combine(Path.GetDirectoryName(destFileName), destNameTemp);
                    startSequenceFrom++;
                }

                enrichLenBy += 1;
            }
            Logger.WriteInfo("ComputeFileNameForRename -> " + destNameTemp);

            return destNameTemp;
        }

        #region <WebApi utils>
        /// <summary>
        /// Requests up to maxElements entry ids for the node as a JSON array; any failure is logged
        /// and returns null, which ends the pass.
        /// </summary>
        private ConcurrentStack<string> GetMarkedFiles(string url, Guid currentNodeId, int maxElements, string token)
        {
            try
            {
                string uriGet = $@"{url}/api/Files/Marked/List/{currentNodeId.ToString()}/{maxElements}";
                Logger.WriteInfo("GetMarkedFiles: " + uriGet + ".");
                var wcInbound = GetWebClientWithToken(token, "application/json");

                // read json
                string jsonResult = wcInbound.DownloadString(uriGet);
                ConcurrentStack<string> result = JsonConvert.DeserializeObject<ConcurrentStack<string>>(jsonResult);
                return result;
            }
            catch (Exception e)
            {
                Logger.WriteError("Unable to GetMarkedFiles ({0}) for nodeId file {1} err={2}", urlWebApi, currentNode.Id, e);
                return null;
            }
        }
        /// <summary>
        /// No try here: failures propagate to ExecuteDownload, which marks the entry erroneous.
        /// </summary>
        private DicomQueueDTO GetSingleMarkedFile(string url, string entryId, string token)
        {
            string uriGet = url + "/api/Files/Marked/" + entryId;
            Logger.WriteInfo("GetSingleMarkedFile: " + uriGet + ".");
            var wcInbound = GetWebClientWithToken(token, "application/json");
            string jsonResult = wcInbound.DownloadString(uriGet);
            DicomQueueDTO result = JsonConvert.DeserializeObject<DicomQueueDTO>(jsonResult);
            return result;
        }
        /// <summary>
        /// Returns the raw response bytes; the empty content type argument differs from the JSON
        /// requests.
        /// </summary>
        private byte[] DownloadMarkedFile(string url, string entryId, string token)
        {
            string uriGet = url + "/api/Files/Marked/" + entryId + "/Download";
            Logger.WriteInfo("DownloadMarkedFile: " + uriGet + ".");
            var wcInbound = GetWebClientWithToken(token, "");
            byte[] data = wcInbound.DownloadData(uriGet);
            Logger.WriteInfo(string.Format("Download complete. {0} ({1:#,###} bytes).", entryId, data.Length));
            return data;
        }
        /// <summary>
        /// Sends a DELETE with an empty body to the entry's Delete endpoint.
        /// </summary>
        private void RemoteDeleteMarkedFile(string url, string entryId, string token)
        {
            string uriGet = url + "/api/Files/Marked/" + entryId + "/Delete";
            Logger.WriteInfo("RemoteDeleteMarkedFile: " + uriGet + ".");

            var wcInbound = GetWebClientWithToken(token, "");
            wcInbound.UploadData(uriGet, "DELETE", new byte[0]);
        }
        /// <summary>
        /// Uploads an empty string to the entry's Complete endpoint once the file has been handled.
        /// </summary>
        private void CompleteFile(string url, string entryId, string token)
        {
            string uriGet = url + "/api/Files/Marked/" + entryId + "/Complete";
            Logger.WriteInfo("CompleteFile: " + uriGet + ".");

            var wcInbound = GetWebClientWithToken(token, "");
            wcInbound.UploadString(uriGet, "");
        }
        /// <summary>
        /// Uploads an empty string to the entry's Erroneus endpoint; called only from the catch
        /// block in ExecuteDownload.
        /// </summary>
        private void ErroneusFile(string url, string entryId, string token)
        {
            string uriGet = url + "/api/Files/Marked/" + entryId + "/Erroneus";

            Logger.WriteInfo("ErroneusFile: " + uriGet + ".");

            var wcInbound = GetWebClientWithToken(token, "");
            wcInbound.UploadString(uriGet, "");
        }
        #endregion
        #region <IWebApiDownloadService Members>
        /// <summary >
        /// Get service information.
        /// </summary >
        /// <returns>Service inforamtion.</returns>
        public ServiceInfo GetServiceInfo()
        {
            // Reports the singleton's construction time and the current process.
            ServiceInfo serviceInfo = new ServiceInfo();
            serviceInfo.StartTime = startTime;
            serviceInfo.Process = System.Diagnostics.Process.GetCurrentProcess();
            return serviceInfo;
        }        
        /// <summary>
        /// Starts the engine
        /// </summary>
        public void Start()
        {
            // Change(0, timeout) fires a pass immediately and then every timeout milliseconds;
            // since each pass disables the timer, the period acts as the gap between passes.
            lock (timerForWebApiProtocol)
            {
                stopped = false;
                timerForWebApiProtocol.Change(0, timeout);
            }
        }

        /// <summary>
        /// Stops the engine (will complete the current downloads)
        /// </summary>
        public void Stop()
        {
            // A running pass is not interrupted; the stopped flag keeps its finally block from
            // re-arming the timer.
            lock (timerForWebApiProtocol)
            {
                stopped = true;
                timerForWebApiProtocol.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
        #endregion
        // Log

        private CommunicationEvent PrepareEvent(string entryId)
        {
            // Only direction, protocol and entry id are set here; the entry id stands in as the
            // file name.
            CommunicationEvent communicationEvent = new CommunicationEvent();
            communicationEvent.CommDirection = CommunicationDirection.Inbound;
            communicationEvent.Protocol = "WebApi";
            communicationEvent.Filename = entryId;
            return communicationEvent;
        }
        private CommunicationErrorEvent PrepareErrorEvent(CommunicationEvent communicationEvent, Exception ex)
        {
            CommunicationErrorEvent communicationErrorEvent = new CommunicationErrorEvent(
                communicationEvent,
                ex.Message,
                ex.InnerException == null ? "<none>" : ex.InnerException.ToString());
            return communicationErrorEvent;
        }
        /// <summary>
        /// Created in InitializeService and also used as the lock object shared by Start, Stop and
        /// the pass's finally block.
        /// </summary>
        private Timer timerForWebApiProtocol;

    }
}
