/*
 * Pulls the files queued for this node from a REST service, stores each one in the client folder
 * configured for its type, and then deletes it on the server. Process fetches the file list as
 * JSON and downloads each item on a thread-pool thread. A BlockingCounter sized by
 * MaxConcurrentDownloads is paired around each work item and waited on at the end. Each download
 * is checked against its SHA-256, written either as-is or unpacked from a zip, and only then
 * removed remotely.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Velderen.Common.Logging;
using Velderen.Communications.Properties;
using Velderen.Common.Helpers;
using Velderen.Common.FileSystem;
using Velderen.LORVENIA.Common.Models;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [Velderen.TaskScheduler.Reflection.ActionType(Id = "RestCallActionGetFiles", Name = "Preleva file da una API Rest e li salva in una cartella")]
    public class RestCallActionGetFiles : Velderen.TaskScheduler.Interfaces.IActionHandler
    {
        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public String Url { get; set; }
        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public bool SkipHashCheck { get; set; }

        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public int MaxConcurrentDownloads { get; set; } = MAX_CONCURRENT_DOWNLOADS_DEFAULT;

        /// <summary>
        /// Shared by every instance and every download thread; FireAction fills each one only while
        /// it is still null.
        /// </summary>
        public static string NodeName;
        public static NodeInfoRegistration NodeInfoRegistration;
        private const int MAX_CONCURRENT_DOWNLOADS_DEFAULT = 5;

        class FileItem
        {
            public string Filename { get; set; }
            public string Sha256 { get; set; }
            public string Guid { get; set; }
            public string Type { get; set; }
            public bool DecompressArchive { get; set; }
        }

        static string ToBase64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// ServicePointManager settings apply process-wide and are set again on every call; the
        /// JSON content type is added only when isJson is true.
        /// </summary>
        static WebClient GetNewWebClient(bool? isJson = true)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var wc = new WebClient();
            if(isJson != null && isJson.Value) wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            return wc;
        }

        public void FireAction(Velderen.TaskScheduler.Actions.ActionContext context)
        {
            if (context.Properties.ContainsKey("Url") && context.Properties["Url"] != null)
            {
                Url = context.Properties["Url"].ToString();
            }
            else
            {
                Logger.WriteInfo("URL mancante obbligatorio");
                throw new Exception("URL mancante obbligatorio nel metodo RestCallActionGetFiles");
            }

            // bool.Parse and int.Parse run before the try block, so a malformed SkipHashCheck or
            // MaxConcurrentDownloads throws out of FireAction instead of being logged.
            if (context.Properties.ContainsKey("SkipHashCheck") && context.Properties["SkipHashCheck"] != null)
            {
                SkipHashCheck = bool.Parse(context.Properties["SkipHashCheck"].ToString());
            }

            if (context.Properties.ContainsKey("MaxConcurrentDownloads") && context.Properties["MaxConcurrentDownloads"] != null)
            {
                MaxConcurrentDownloads = int.Parse(context.Properties["MaxConcurrentDownloads"].ToString());
            }

            try
            {
                if(NodeName == null) NodeName = Settings.Default.NodeName;
                if(NodeInfoRegistration == null) NodeInfoRegistration = RuntimeService.GetNodeInfoRegistration();

                Process();
            }
            catch (Exception ex)
            {
                Logger.WriteInfo("Errore in esecuzione query: " + ex.Message);
                Logger.WriteInfo("Url: " + Url);
                Logger.WriteError(ex);
            }
        }

        internal void Process()
        {
            Logger.WriteInfo("Fetching files from " + Url);
            var fetchFilesJson = GetFiles();
            // The JSON must be an array of objects whose properties bind to FileItem; an empty
            // array ends the run early.
            var items = JsonConvert.DeserializeObject<List<FileItem>>(fetchFilesJson);
            if(items.Count == 0)
            {
                Logger.WriteInfo("No files found to download.");
                return;
            }

            Logger.WriteInfo($"Fetch finished. Found {items.Count} files to download.");
            using(var blockingCounter = new Velderen.Common.Helpers.BlockingCounter(MaxConcurrentDownloads))
            {
                int taskNum = 0;
                foreach(var fileItem in items)
                {
                    Console.WriteLine("Submitting task {0}", taskNum);
                    // Incrementa contatore prima di chiamare il thread.
                    blockingCounter.WaitableIncrement(-1);
                    
                    // fileItem is a new variable on each foreach iteration, so each work item
                    // captures its own item, and taskNum is passed as the state so that each one
                    // logs its own number. The finally block pairs the decrement with the
                    // increment above even when the download throws.
                    if(!ThreadPool.QueueUserWorkItem(
                        (object counter) =>
                        {
                            try
                            {
                                BackgroundDownload(fileItem);
                                Console.WriteLine("Task {0} done.", counter);
                            }
                            catch(Exception ex)
                            {
                                Console.Error.WriteLine("Task {0} failed: {1}", counter, ex.Message);
                                Logger.WriteError($"Error processing {fileItem.Filename}. {ex}");
                            }
                            finally
                            {
                                blockingCounter.WaitableDecrement(-1);
                            }
                        },
                        taskNum
                    ))
                    {
                        // If the pool does not accept the item, the increment made for it is
                        // undone here so the final wait does not count it.
                        blockingCounter.WaitableDecrement(-1);
                        Console.Error.WriteLine("Failed to submit task {0} for execution.", taskNum);
                    }
                    taskNum++;
                }

                // Waits up to 3600000 ms, which is one hour, for outstanding downloads before the
                // counter is disposed.
                blockingCounter.CloseAndWait(3600000);
            }
        }

        /// <summary>
        /// A failed hash check returns null and skips both saving and remote deletion, so the file
        /// stays on the server; an exception in HandleFile also leaves it there.
        /// </summary>
        void BackgroundDownload(object state)
        {
            FileItem fileItem = (FileItem)state;
            Logger.WriteInfo("Starting download " + fileItem.Filename + " (" + fileItem.Guid + ").");
            byte[] data = DownloadFile(fileItem);
            if(data == null) return;
            HandleFile(fileItem, data);
            RemoteDeleteFile(fileItem);
        }

        private string GetFiles()
        {
            // The node name is Base64-encoded from UTF-8 and then URL-escaped, because Base64 can
            // contain +, / and =; e.g. ab becomes YWI= and then YWI%3D in the path.
            string url = $"{Url}/api/Files/{Uri.EscapeDataString(ToBase64(NodeName))}";
            WebClient wc = GetNewWebClient();
            return wc.DownloadString(url);
        }

        private byte[] DownloadFile(FileItem fileItem)
        {
            string url = $"{Url}/api/Files/{Uri.EscapeDataString(ToBase64(NodeName))}/{fileItem.Guid}";
            WebClient wc = GetNewWebClient(false);
            byte[] data = wc.DownloadData(url);
            var checksum = HashHelper.SHA256CheckSum(data);
            // The comparison ignores case, so an upper-case hex digest in the list still matches;
            // with SkipHashCheck set, a mismatch only logs a warning and the data is still
            // returned.
            bool hashMatch = checksum.Equals(fileItem.Sha256, StringComparison.OrdinalIgnoreCase);
            if (!hashMatch)
            {
                if (!SkipHashCheck)
                {
                    Logger.WriteError("Error downloading " + fileItem.Filename + ". Hash mismatch.\r\n" + fileItem.Sha256 + " - " + checksum);
                    return null;
                }
                else
                {
                    Logger.WriteWarning("Warning: Hash check failed for " + fileItem.Filename + ".\r\n" + fileItem.Sha256 + " - " + checksum);
                }
            }
            Logger.WriteInfo($"Download complete. {fileItem.Filename} ({data.Length:#,###} bytes).");
            return data;
        }

        private void RemoteDeleteFile(FileItem fileItem)
        {
            string url = $"{Url}/api/Files/{Uri.EscapeDataString(ToBase64(NodeName))}/{fileItem.Guid}";
            WebClient wc = GetNewWebClient(false);
            // UploadData with the DELETE method and an empty body sends an HTTP DELETE for this
            // file's Guid.
            wc.UploadData(url, "DELETE", new byte[] { });
        }

        /// <summary>
        /// Type is parsed case-insensitively into FeFolderType and mapped to the first registered
        /// out folder of that type; an unknown type, or a type with no folder, throws. Only a .zip
        /// file flagged DecompressArchive is unpacked, and every other file is written whole.
        /// </summary>
        private void HandleFile(FileItem fileItem, byte[] data)
        {
            FeFolderType enumValue;
            string outp = null;
            bool isZip = Path.GetExtension(fileItem.Filename).Equals(".zip", StringComparison.OrdinalIgnoreCase);
            if(Enum.TryParse(fileItem.Type, true, out enumValue))
            {
                outp = NodeInfoRegistration.FoldersOut.FirstOrDefault(f => f.Type == enumValue)?.ClientFolder;
            }
            if(outp == null) throw new ArgumentOutOfRangeException("Type");

            if(!isZip || !fileItem.DecompressArchive)
            {
                Logger.WriteInfo("Saving " + fileItem.Filename + " (" + fileItem.Guid + ") to to " + outp + ".");
                File.WriteAllBytes(GetPathInsideFolder(outp, fileItem.Filename), data);
            }
            else
                HandleZipFile(outp, data);


        }

        /// <summary>
        /// Resolves fileName under folder and throws for any result outside it. The added trailing
        /// separator stops a sibling such as C:\out2 from passing the prefix check for C:\out; e.g.
        /// ..\x.txt under C:\out resolves to C:\x.txt and throws. An empty folder means the current
        /// directory.
        /// </summary>
        private static string GetPathInsideFolder(string folder, string fileName)
        {
            string baseFull = string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(folder);
            if(!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string targetFull = Path.GetFullPath(Path.Combine(baseFull, fileName));
            if(!targetFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentOutOfRangeException("Filename");
            return targetFull;
        }

        void HandleZipFile(string outFolder, byte[] data)
        {
            Logger.WriteInfo("Decompressing zip file to " + outFolder + ".");

            var tempFile = Path.GetTempFileName();
            try
            {
                using(var tempDir = new TempDirectory())
                {
                    File.WriteAllBytes(tempFile, data);
                    var files = ZipFileHelper.DecompressWithObFileSupport(tempFile, tempDir.DirectoryPath, FileAction.Copy);

                    // Extracted paths are flattened to their file names in outFolder, and any
                    // existing file of that name is deleted first, so entries with the same name
                    // in different subfolders replace one another in turn.
                    foreach(var file in files)
                    {
                        var newLocation = Path.Combine(outFolder, Path.GetFileName(file));
                        if(File.Exists(newLocation)) File.Delete(newLocation);
                        FileSystemHelper.SecureFileMove(file, newLocation);
                        try
                        {
                            FileSystemAcl.GrantAccess(newLocation);
                        }
                        catch(InvalidOperationException ex)
                        {
                            // A GrantAccess failure whose message contains 50 or 32 is logged as a
                            // warning and the loop goes on; any other InvalidOperationException is
                            // logged and rethrown, which stops the remaining moves.
                            if(ex.Message.Contains("50") || ex.Message.Contains("32"))
                            {
                                Logger.WriteWarning($"FileSystemAcl.GrantAccess failed\r\n{ex}", ex);
                            }
                            else
                            {
                                Logger.WriteError($"FileSystemAcl.GrantAccess failed\r\n" +
                                    $"HRESULT: {ex.HResult}", ex);
                                throw;
                            }
                        }
                    }
                }
            }
            finally
            {
                // The temporary zip is deleted even after a failure, and a failed delete is
                // ignored so that it cannot replace the exception already in flight.
                try
                {
                    File.Delete(tempFile);
                }
                catch
                { }
            }
        }
    }
}
