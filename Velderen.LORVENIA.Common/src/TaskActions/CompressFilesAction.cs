/*
 * Moves files older than DaysOlderThan days from an input folder tree into a new zip archive in an
 * output folder, deleting each source file once its bytes are written. It can then test the
 * archive. FireAction reads and expands the context properties, validates them, builds a
 * timestamped archive name and opens the zip stream. CompressFolder walks the tree recursively and
 * writes entries whose paths are relative to the input folder, and VerifyZipFile reopens the
 * finished file. Validation problems are logged and end the action without an exception, but
 * errors while compressing escape FireAction after the archive is closed.
 */
using Velderen.Common.Logging;
using Velderen.Communications;
using Velderen.Communications.Helpers;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "CompressFilesAction", Name = "Compress files in folder")]
    public class CompressFilesAction : IActionHandler
    {
        private string _currentDir;
        [ActionProperty]
        public string CurrentDir { get => _currentDir; set => _currentDir = value; }

        private string _filter;
        [ActionProperty]
        public string Filter { get => _filter; set => _filter = value; }

        private string _outputFolder;
        [ActionProperty]
        public string OutputFolder { get => _outputFolder; set => _outputFolder = value; }

        private string _archiveName;
        [ActionProperty]
        public string ArchiveName { get => _archiveName; set => _archiveName = value; }

        [ActionProperty] public string ArchiveNameDateFormat { get; set; } = "yyyyMMdd_HHmmss_fff";

        private int _daysOlderThan;
        [ActionProperty]
        public int DaysOlderThan { get => _daysOlderThan; set => _daysOlderThan = value; }

        private bool _verifyZip;
        [ActionProperty]
        public bool VerifyZip { get => _verifyZip; set => _verifyZip = value; }

        public void FireAction(ActionContext context)
        {
            _currentDir = (string)context.Properties["CurrentDir"];
            _filter = (string)context.Properties["Filter"];
            _outputFolder = (string)context.Properties["OutputFolder"];
            _archiveName = (string)context.Properties["ArchiveName"];
            // Reset on every run, so VerifyZip stays false when the property is absent or is not a
            // valid boolean text.
            _verifyZip = false;
            if (context.Properties.ContainsKey("VerifyZip"))
                bool.TryParse((string)context.Properties["VerifyZip"], out _verifyZip);

            string nodeName = Velderen.Communications.Properties.Settings.Default.NodeName;
               
            _archiveName = NodeHelper.HandleDynamicFields(_archiveName);
            _currentDir = NodeHelper.HandleDynamicFields(_currentDir);
            _outputFolder = NodeHelper.HandleDynamicFields(_outputFolder);

            if (context.Properties["DaysOlderThan"] != null)
            {
                _daysOlderThan = Convert.ToInt32(context.Properties["DaysOlderThan"]);
            }

            if (String.IsNullOrEmpty(_outputFolder))
            {
                Logger.WriteError("The destination folder path is required.");
            }
            else
            {
                // The output folder is created before the input checks, so it can exist even when
                // the action then stops on a validation error.
                if (!Directory.Exists(_outputFolder))
                {
                    Directory.CreateDirectory(_outputFolder);
                }

                if (String.IsNullOrEmpty(_currentDir))
                {
                    Logger.WriteError("The input folder path is required.");
                }
                else if (!Directory.Exists(_currentDir))
                {
                    Logger.WriteError("The input folder doesn't exists.");
                }
                else if (String.IsNullOrEmpty(_archiveName))
                {
                    Logger.WriteError("The archive name is required.");
                }
                else
                { 
                    //Optional parameters:
                    if (context.Properties.ContainsKey("ArchiveNameDateFormat"))
                    {
                        ArchiveNameDateFormat = (string)context.Properties["ArchiveNameDateFormat"];
                    }

                    Logger.WriteInfo(string.Format("Compressing files older than {0} days in folder {1}.", _daysOlderThan, _currentDir));

                    // With the default format, the name is ArchiveName, then an underscore, eight
                    // date digits, an underscore, six time digits, an underscore, three
                    // millisecond digits and .zip.
                    _archiveName = string.Format("{0}_{1}.zip", _archiveName, DateTime.Now.ToString(ArchiveNameDateFormat));

                    // A new archive is created even when no file turns out to be old enough, which
                    // gives an empty zip.
                    FileStream fsOut = File.Create(Path.Combine(_outputFolder, _archiveName));

                    ZipOutputStream zipStream = new ZipOutputStream(fsOut);
                    // Compression level on SharpZipLib's scale from 0, store only, to 9, best
                    // compression.
                    zipStream.SetLevel(3);

                    // Number of characters stripped from full paths to get entry names: for input
                    // C:\in (length 5) the offset is 6, so C:\in\sub\a.txt becomes sub\a.txt; a
                    // trailing backslash is already counted in the length.
                    int folderOffset = _currentDir.Length + (_currentDir.EndsWith("\\") ? 0 : 1);
                    // With DaysOlderThan 0 the cutoff is the current time, so every file written
                    // before the run qualifies.
                    DateTime fileDateOlderThanDate = DateTime.Now.AddDays(-_daysOlderThan);

                    try
                    {
                        CompressFolder(_currentDir, _filter, zipStream, folderOffset, fileDateOlderThanDate);
                    }
                    finally
                    {
                        // Making the zip stream own the file stream means Close also flushes and
                        // closes the file, which finishes the archive; this runs even when
                        // compression throws.
                        zipStream.IsStreamOwner = true;
                        zipStream.Close();
                    }

                    // Verification runs only after Close, when the archive is complete; fsOut.Name
                    // still gives the path after the stream is closed.
                    if (_verifyZip)
                        VerifyZipFile(fsOut.Name);
                }
            }
        }

        /// <summary>
        /// Adds every file in path that matches filter and is older than the cutoff, then recurses
        /// into each subfolder with the same offset so entry names keep the folder structure.
        /// Folders themselves are never removed. Directory.GetFiles rejects a null filter, so
        /// Filter must be set.
        /// </summary>
        private void CompressFolder(string path, string filter, ZipOutputStream zipStream, int folderOffset, DateTime fileDateOlderThanDate)
        {
            string[] files = Directory.GetFiles(path, filter);

            foreach (string filename in files)
            {
                FileInfo fileInfo = new FileInfo(filename);
                if (fileInfo.LastWriteTime < fileDateOlderThanDate)
                {
                    Logger.WriteInfo(string.Format("Compressing {0}.", filename));

                    string entryName = filename.Substring(folderOffset);
                    // CleanName drops any drive part and turns backslashes into the forward
                    // slashes that zip entries use, e.g. sub\a.txt becomes sub/a.txt.
                    entryName = ZipEntry.CleanName(entryName);

                    ZipEntry newEntry = new ZipEntry(entryName);
                    // The entry keeps the file's own modification time rather than the time of
                    // archiving.
                    newEntry.DateTime = fileInfo.LastWriteTime;
                    newEntry.Size = fileInfo.Length;

                    zipStream.PutNextEntry(newEntry);

                    byte[] buffer = new byte[4096];
                    using (FileStream streamReader = File.OpenRead(filename))
                    {
                        StreamUtils.Copy(streamReader, zipStream, buffer);
                    }
                    zipStream.CloseEntry();

                    // The file is deleted only after CloseEntry, so it is removed once its content
                    // has been written to the zip stream; a failure before this point leaves the
                    // file in place.
                    File.Delete(filename);
                }
            }

            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                CompressFolder(folder, filter, zipStream, folderOffset, fileDateOlderThanDate);
            }
        }

        private void VerifyZipFile(string zipFilePath)
        {
            try
            {
                var zipfile = new ZipFile(zipFilePath);
                // TestArchive(true) checks each entry's data as well as its headers. An exception
                // while opening or testing is reported the same way as a failed test.
                if(zipfile.TestArchive(true))
                {
                    Logger.WriteInfo("File " + zipFilePath + " is valid");
                }
                else
                {
                    Logger.WriteError("File " + zipFilePath + " is corrupted or invalid");
                }
                zipfile.Close();
            }
            catch (Exception)
            {
                Logger.WriteError("File " + zipFilePath + " is corrupted or invalid");
            }
        }

    }
}
