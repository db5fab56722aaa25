using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

using Velderen.Common.Logging;
using System.Reflection;
using System.Threading;

namespace Velderen.Common.FileSystem
{
    public static class FileSystemHelper
    {
        private const int SMALL_FILE_LENGTH = 10240;
        private const int SmallBuffer = 5120;
        private const int MediumBuffer = 10240;
        private const int LargeBuffer = 1048576;

        private const string dateFormatStart = "[DATE:";
        private const string dateFormatEnd = ":DATE]";

        /// <summary>
        /// The source is deleted only if the copy did not throw.
        /// </summary>
        public static void MoveFile(string sourceFileName, string destFileName)
        {
            CopyFile(sourceFileName, destFileName);
            File.Delete(sourceFileName);
        }

        /// <summary>
        /// With Rename, or with Append to a missing target, CopyFile has already moved the source.
        /// File.Delete does not throw for a missing file. Copy keeps the source.
        /// </summary>
        public static void MoveFile(string sourceFileName, string destFileName, FileAction fileAction)
        {
            CopyFile(sourceFileName, destFileName, fileAction, false);
            if (fileAction != FileAction.Copy)
                File.Delete(sourceFileName);
        }

        public static void CopyFile(string sourceFileName, string destFileName)
        {
            CopyFile(sourceFileName, destFileName, FileAction.Overwrite, false);
        }

        /// <summary>
        /// forcecopy only matters for Rename.
        /// </summary>
        public static void CopyFile(string sourceFileName, string destFileName, FileAction fileAction, bool forcecopy = false)
        {
            try
            {
                Logger.WriteInfo(string.Format("Copying file {0} to {1}", sourceFileName, destFileName));

                FileInfo fi = new FileInfo(sourceFileName);
                string dir = Path.GetDirectoryName(destFileName);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // A read-only target cannot be opened for append, so append falls back to writing
                // under a numbered name beside it.
                if (File.Exists(destFileName) &&
                    ((File.GetAttributes(destFileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) &&
                    fileAction == FileAction.Append)
                {
                    fileAction = FileAction.Rename;
                }

                // Check space on destination
                if (!IsEnoughSpaceForOperation(destFileName, fi.Length))
                {
                    throw new IOException("Cannot perform operation. Not enough space on destination drive.");
                }

                // First option is to Overwrite; Move, Copy and Delete also replace the target
                if (fileAction == FileAction.Overwrite || fileAction == FileAction.Move || fileAction == FileAction.Copy || fileAction == FileAction.Delete)
                {
                    fi.CopyTo(destFileName, true);
                }

                // Second is Append
                if (fileAction == FileAction.Append)
                {
                    if (File.Exists(destFileName))
                    {
                        AppendToFile(sourceFileName, destFileName);
                    }
                    else
                    {
                        // With no target to append to, the source is moved there, so the source is
                        // gone when this returns.
                        MoveFile(sourceFileName, destFileName);
                    }
                }

                // Third is Rename in case the file exists
                else if (fileAction == FileAction.Rename)
                {
                    string renamefile = ComputeFileNameForRename(destFileName);

                    if (forcecopy) {
                        fi.CopyTo(renamefile);
                    } else {
                        // Without forcecopy, Rename moves the source rather than copying it.
                        fi.MoveTo(renamefile);
                    }
                }

                // None and AddOnly never replace a target: an existing one makes the copy fail
                else if (fileAction == FileAction.None || fileAction == FileAction.AddOnly)
                {
                    fi.CopyTo(destFileName, false);
                }

                // Safe, AddExtension and Skip copy beside an existing target under a numbered name
                else if (fileAction == FileAction.Safe || fileAction == FileAction.AddExtension || fileAction == FileAction.Skip)
                {
                    fi.CopyTo(ComputeFileNameForRename(destFileName));
                }

                // AppendCurrentTime and CreateTimestamp copy beside an existing target with the time in its name
                else if (fileAction == FileAction.AppendCurrentTime || fileAction == FileAction.CreateTimestamp)
                {
                    fi.CopyTo(ComputeFileNameWithTime(destFileName));
                }
            }
            catch (System.IO.FileNotFoundException fnfEx)
            {
                Logger.WriteError("The file or directory cannot be found.");
                throw fnfEx;
            }
            catch (System.IO.DirectoryNotFoundException dnfEx)
            {
                Logger.WriteError("The file or directory cannot be found.");
                throw dnfEx;
            }
            catch (System.IO.DriveNotFoundException drvNFEx)
            {
                Logger.WriteError("The drive specified in 'path' is invalid.");
                throw drvNFEx;
            }
            catch (System.IO.PathTooLongException pathTlEx)
            {
                Logger.WriteError("'path' exceeds the maxium supported path length.");
                throw pathTlEx;
            }
            catch (System.UnauthorizedAccessException unAEx)
            {
                Logger.WriteError("You do not have permission to create this file.");
                throw unAEx;
            }
            catch (System.IO.IOException ioEx)
            {
                // Reached for IOExceptions not caught above, including the low-space one thrown
                // earlier. The more specific IOException subclasses must stay ahead of this
                // handler.
                Logger.WriteError(string.Format("Exception copying file to destination: {0}", ioEx.Message));

                Logger.WriteError(ioEx);

                if (ioEx.InnerException != null)
                    Logger.WriteError(ioEx.InnerException);
            
                throw ioEx;
            }
        }

        public static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);
         }

        /// <summary>
        /// Returns destFileName unchanged if it does not exist. Otherwise it replaces the extension
        /// with a zero-padded counter. For "data.csv" it tries "data.000" to "data.999", then
        /// widens to four digits. The counter does not reset when the width grows, so the next name
        /// tried is "data.1000".
        /// </summary>
        public static string ComputeFileNameForRename(string destFileName)
        {
            int startNumber = 0;
            int Padding = 3;

            // Prepare string to handle more efficiently
            string newFileName = destFileName;
            FileInfo fi = new FileInfo(destFileName);

            // The stem is taken once from the original name, so every candidate keeps it. For
            // example, "data.csv" gives "data".
            string staticFileName = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);

            while (fi.Exists)
            {
                // Create int limit considering the padding
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < Padding; i++)
                {
                    // Append 9 for each padding needed
                    builder.Append('9');
                }

                int limit = int.Parse(builder.ToString());

                while (fi.Exists && startNumber <= limit)
                {
                    // Form new DestFileName with new extension
                    string sNewExtension = startNumber.ToString().PadLeft(Padding, '0');
                    // The original extension is dropped.
                    newFileName = Path.Combine(fi.DirectoryName, staticFileName + "." + sNewExtension);

                    // Instantiate new FileInfo
                    fi = new FileInfo(newFileName);

                    // Increase startNumber
                    startNumber++;
                }

                // Raise padding for more files
                Padding++;
            }

            return newFileName;
        }

        /// <summary>
        /// Returns destFileName unchanged if it does not exist. Otherwise the local time goes before
        /// the extension: "data.csv" gives "data_20240102030405678.csv", numbered as in
        /// ComputeFileNameForRename if that name exists too.
        /// </summary>
        private static string ComputeFileNameWithTime(string destFileName)
        {
            if (!File.Exists(destFileName))
                return destFileName;
            string timedFileName = Path.Combine(Path.GetDirectoryName(destFileName), Path.GetFileNameWithoutExtension(destFileName)
                + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(destFileName));
            return ComputeFileNameForRename(timedFileName);
        }

        private static string WildcardToRegex(string pattern)
        {
            // Only * and ? are converted. Dots and other regex characters pass through, so "."
            // matches any character.
            return pattern.Replace("*", "(.*)").Replace("?", "(.)");
        }

        private static string ApplyWildcards(string replacementPattern, Match match)
        {
            StringBuilder sb = new StringBuilder();
            int group = 1;
            foreach (char c in replacementPattern)
            {
                if (c == '*' || c == '?')
                {
                    if (group < match.Groups.Count)
                        sb.Append(match.Groups[group].Value);
                    group++;
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each '.' in source takes the character at the same index in dest. dest must reach every
        /// such index.
        /// </summary>
        public static string ReplaceOnPattern(string source, string dest)
        {
            StringBuilder sb = new StringBuilder(source);
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == '.')
                {
                    sb[i] = dest[i];
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Compute fileName on pattern.
        /// Supports both regular expressions as well as wildcards
        /// </summary>
        /// <param name="fileName">Name of the file to be checked</param>
        /// <param name="matchPattern">Pattern the file name must match</param>
        /// <param name="replacementPattern">Pattern used to form the new file name</param>
        /// <returns>Return formed file on rule if pattern matches, string.Empty otherwise</returns>
        public static string ComputeFileNameOnPattern(string fileName, string matchPattern, string replacementPattern)
        {
            string returnFile = string.Empty;
            ProcessPattern(ref replacementPattern);

            // Case where dealing with a Wildcard request
            if (replacementPattern.Contains("*") || replacementPattern.Contains("?"))
            {
                // Transform pattern to regex
                string fromRegex = WildcardToRegex(matchPattern);
                // Check the pattern
                Match match = Regex.Match(fileName, fromRegex);
                if (match.Success)
                {
                    // Each wildcard in the replacement takes the text captured by the
                    // wildcard at the same position in the match pattern; the text around the
                    // match is kept.
                    returnFile = fileName.Substring(0, match.Index) + ApplyWildcards(replacementPattern, match)
                        + fileName.Substring(match.Index + match.Length);
                }
            }
            else
            {
                // Check matching pattern
                if (Regex.IsMatch(fileName, matchPattern, RegexOptions.IgnoreCase))
                {
                    returnFile = Regex.Replace(fileName, matchPattern, replacementPattern, RegexOptions.IgnoreCase);
                }
            }

            return returnFile;
        }

        /// <summary>
        /// Expands the first [DATE:...:DATE] token with local DateTime.Now. Both markers are 6
        /// characters long, so endIndex - startIndex - 6 is exactly the format text. All markers
        /// are removed, and every occurrence of that format text is replaced.
        /// </summary>
        public static void ProcessPattern(ref string pattern)
        {
            // Check if it has a date format
            if (pattern.Contains(dateFormatStart))
            {
                int startIndex = pattern.IndexOf(dateFormatStart);
                int endIndex = pattern.IndexOf(dateFormatEnd);

                string dateFormat = pattern.Substring(startIndex + dateFormatStart.Length, endIndex - startIndex - dateFormatEnd.Length);

                pattern = pattern.Replace(dateFormatStart, string.Empty).Replace(dateFormatEnd, string.Empty).Replace(dateFormat, DateTime.Now.ToString(dateFormat));
            }
        }

        /// <summary>
        /// Check if there is enough space for processing a file on a destination.
        /// </summary>
        /// <param name="destFileName">File name with absolute path</param>
        /// <param name="neededDiskSpace">Size of the file in bytes</param>
        /// <returns>True if it okay, false otherwise</returns>
        public static bool IsEnoughSpaceForOperation(string destFileName, long neededDiskSpace)
        {
            // Stays true when DriveInfo rejects the root, as with a UNC or relative path. Such
            // paths therefore pass the check.
            bool returnBool = true;
            try
            {
                DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(destFileName));

                // Check if the needed disk space is available here
                returnBool = driveInfo.AvailableFreeSpace > neededDiskSpace;
            }
            catch (ArgumentException)
            {
                // The file is in a local path
            }

            return returnBool;
        }

        public static void AppendToFile(string from, string to)
        {
            var errorCount = 0;

            // Length before appending, used to cut the target back if a non-retried error occurs.
            var oldLength = new FileInfo(to).Length;
            byte[] buffer = new byte[MediumBuffer];
            using (FileStream fsF = File.Open(from, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                while (true)
                {
                    errorCount++;
                    try
                    {
                        using (FileStream fsT = File.Open(to, FileMode.Append, FileAccess.Write, FileShare.None))
                        {
                            int BytesRead = 0;
                            while ((BytesRead = fsF.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fsT.Write(buffer, 0, BytesRead);
                            }
                        }

                        // All ok, all went through, break
                        break;
                    }
                    catch (IOException ioe)
                    {
                        // Only this HResult is retried, for up to 8 attempts. Any other
                        // IOException truncates the target back to its pre-append length and
                        // rethrows.
                        if (ioe.HResult == -2147024864)
                        {
                            // Log every attempt because after 8 it fails
                            Logger.WriteWarning($"TRY {errorCount} - {from} {ioe.Message}");
                            if (errorCount == 8)
                                throw;

                            // A fresh Guid seed keeps callers created in the same instant from
                            // sharing a time-based seed. Next(5) gives 0 to 4, so the pause is 0
                            // to 4 seconds and can be none.
                            Random rnd = new Random(Guid.NewGuid().GetHashCode());
                            Thread.Sleep(1000 * rnd.Next(5));
                        }
                        else
                        {
                            // Purge anything added so far
                            using (FileStream fsT = File.Open(to, FileMode.Open, FileAccess.Write))
                            {
                                fsT.SetLength(oldLength);
                            }
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies with overwrite and leaves the source in place. It retries any exception, pausing
        /// 0 to 4 seconds, and rethrows on the 8th attempt. Attempts are logged to the console
        /// only.
        /// </summary>
        public static void SecureFileMove(string sourceFileName, string destFileName)
        {
            var errorCount = 0;

            while (true)
            {
                errorCount++;

                try
                {
                    CopyFile(sourceFileName, destFileName);
                }
                catch (Exception ioe)
                {
                    // Log every attempt because after 8 it fails
                    Console.WriteLine($"TRY {errorCount} - Copy {sourceFileName} in {destFileName} - {ioe.Message}");
                    if (errorCount == 8)
                        throw;

                    Random rnd = new Random(Guid.NewGuid().GetHashCode());
                    Thread.Sleep(1000 * rnd.Next(5));

                    continue;
                }

                // All ok, all went through, break
                break;
            }
        }

        /// <summary>
        /// Polls every 100 ms until the open succeeds or the summed sleeps reach waitBeforeFail ms.
        /// For example, 1000 allows 10 failed attempts. Any exception counts as a failure,
        /// including a missing file. Returns null on timeout, and the caller owns the returned
        /// stream.
        /// </summary>
        public static FileStream TryToOpenFile(string fileName, FileAccess access, int waitBeforeFail)
        {
            FileStream fsFile = null;
            bool bOk = false;
            int ite = 0;
            do
            {
                try
                {
                    fsFile = new FileStream(fileName, FileMode.Open, access);
                    bOk = true;
                }
                catch
                {
                    fsFile = null;
                    System.Threading.Thread.Sleep(100);
                    bOk = ((ite += 100) >= waitBeforeFail);
                }
            } while (!bOk);

            return fsFile;
        }

        public static bool IsFileLocked(string filename, int waitBeforeFail)
        {
            // waitBeforeFail is in seconds here but in milliseconds for TryToOpenFile.
            int waitBeforeFailMillisecond = (int)TimeSpan.FromSeconds(waitBeforeFail).TotalMilliseconds;

            FileStream file = TryToOpenFile(filename, FileAccess.Read, waitBeforeFailMillisecond);

            // A missing or unreadable file is also reported as locked once the wait expires.
            if (file == null)
            {
                Logger.WriteError($"File {filename} is locked and timeout expired.");
                return true;
            }
            else
            {
                file.Close();

                return false;
            }
        }

        /// <summary>
        /// A path whose directory is not ordinally equal to the entry assembly's directory is
        /// rebased there by file name. A bare "x.cfg" has an empty directory and is rebased. null
        /// is returned as is.
        /// </summary>
        public static string GetLocalFilePath(string localFile)
        {
            if( localFile != null)
            {
                // Not full, should be local, but check
                string localDir = Path.GetDirectoryName(localFile);
                string assemblyDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                if( string.CompareOrdinal(localDir, assemblyDir) != 0)
                    localFile = Path.Combine(assemblyDir, Path.GetFileName(localFile));
            }

            return localFile;
        }

        /// <summary>
        /// Creates or truncates the file and writes fileSize zero bytes in chunks of at most 1 MiB.
        /// For example, 2.5 MiB is written as 1 + 1 + 0.5 MiB. Zero or a negative size leaves an
        /// empty file.
        /// </summary>
        public static void PrepareFile(string fileName, long fileSize)
        {
            int chunkSize = LargeBuffer;
            byte[] data;

            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                long sizeRead = 0;

                while (sizeRead < fileSize)
                {
                    int readSize = ((fileSize - sizeRead) < chunkSize) ? (int)(fileSize - sizeRead) : chunkSize;

                    data = new byte[readSize];
                    fs.Write(data, 0, readSize);
                    sizeRead += readSize;
                }
            }
        }
    }
}
