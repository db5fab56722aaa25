using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Velderen.Common.FileSystem;

namespace Velderen.Common.Helpers
{
    /// <summary>
    /// Unpacks a zip and moves either every top-level file or only those an ob file lists,
    /// returning the destination paths.
    /// </summary>
    public static class ZipFileHelper
    {
        /// <summary>
        /// Decompresses the file with ob file support, if file is ob, then it points to the file where real name of file is stored
        /// and that is put in destination folder instead.
        /// </summary>
        /// <param name="zipFileName">Name of the zip file.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        /// <param name="fileAction">The file action.</param>
        public static string[] DecompressWithObFileSupport(string zipFileName, string destinationFolder, FileAction fileAction)
        {
            // The destination must exist before files are moved into it.
            if (!Directory.Exists(destinationFolder))
                Directory.CreateDirectory(destinationFolder);

            var files = new List<string>();

            using (var tempDirectory = new TempDirectory())
            {
                FastZip fastZip = new FastZip();
                const string filter = null;
                // Extracts into a throwaway folder first, so only the chosen files ever reach the
                // destination; the temp folder goes away when the using block ends.
                fastZip.ExtractZip(zipFileName, tempDirectory.DirectoryPath, FastZip.Overwrite.Always, null, null, filter, true);

                // Only top-level files are listed, so anything extracted into subfolders is never
                // moved.
                var unZippedFiles = Directory.GetFiles(tempDirectory.DirectoryPath);

                // there is always at most one ob file in single zip file
                var obFile = unZippedFiles.FirstOrDefault(f => Path.GetExtension(f).Equals(".ob", StringComparison.OrdinalIgnoreCase));
                if (obFile == null)
                {
                    //Not an ob file
                    foreach (var file in unZippedFiles)
                    {
                        var destinationFile = Path.Combine(destinationFolder, Path.GetFileName(file));
                        FileSystemHelper.MoveFile(file, destinationFile, fileAction);

                        files.Add(destinationFile);
                    }

                    return files.ToArray();
                }
                var obFileContentArray = File.ReadAllText(obFile).Split(';');
                // Only more than two fields pass, so a file with exactly two fields is rejected
                // even though only the second one is read.
                if (!(obFileContentArray.Length > 2))
                    throw new Exception("Invalid OB file. Expected at least 2 fields.");
                // The second field holds the listed names separated by "|||", with empty entries
                // dropped; everything else extracted, including the ob file itself, is left in the
                // temp folder.
                unZippedFiles = obFileContentArray[1].Split(new[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var file in unZippedFiles)
                {
                    // Only the bare file name is kept, so any folders in a listed entry are
                    // ignored and both paths stay directly under their folders.
                    var sourceFile = Path.Combine(tempDirectory.DirectoryPath, Path.GetFileName(file));
                    var destinationFile = Path.Combine(destinationFolder, Path.GetFileName(file));
                    FileSystemHelper.MoveFile(sourceFile, destinationFile, fileAction);

                    files.Add(destinationFile);
                }

                return files.ToArray();

            }
        }
    }
}
