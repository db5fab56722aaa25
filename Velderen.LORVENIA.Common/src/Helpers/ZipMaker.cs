using System;
using System.Collections.Generic;
using System.IO;

using Velderen.Common.Logging;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Velderen.LORVENIA.Common.Helpers
{
 public static class ZipMaker
 {
  /// <summary>
  /// Returns the archive path, or an empty string when the folder or archive name is missing; the
  /// sources are deleted only after the archive is closed.
  /// </summary>
  public static string ZipFilesAndThenDeleteSourceFiles (string outputFolder, List<string> filePaths, string archiveName)
  {
   if (String.IsNullOrEmpty (outputFolder))
   {
    Logger.WriteError ("The destination folder path is required.");
    return string.Empty;
   }

   // The folder is created before the archive name is checked, so a call with no name can still
   // leave an empty folder behind.
   if (!Directory.Exists (outputFolder))
   {
    Directory.CreateDirectory (outputFolder);
   }

   if (String.IsNullOrEmpty (archiveName))
   {
    Logger.WriteError ("The archive name is required.");
    return string.Empty;
   }

   Logger.WriteInfo (String.Format ("Compressing files in folder {0}.", outputFolder));

   string zipfileName = Path.Combine (outputFolder, archiveName);

   // File.Create overwrites any existing archive with the same name.
   using (FileStream stream = File.Create (zipfileName))
   {
    using (ZipOutputStream zipOutputStream = new ZipOutputStream (stream))
    {
     zipOutputStream.SetLevel (3); // 0 - store only to 9 - means best compression

     foreach (string filePath in filePaths)
     {
      FileInfo fileInfo = new FileInfo (filePath);
      Logger.WriteInfo (String.Format ("Compressing {0}.", filePath));

      // Only the file name is kept, so two sources with the same name in different folders both go
      // into the archive under one name.
      string fileNameInZip = Path.GetFileName (filePath);

      //... Clean the file name
      fileNameInZip = ZipEntry.CleanName (fileNameInZip);
      ZipEntry entry = new ZipEntry (fileNameInZip);

      //... Setup the entry data as required.
      entry.DateTime = fileInfo.LastWriteTime;
      // The entry size is set from the file length before the content is written.
      entry.Size = fileInfo.Length;

      //... Putting a file into a compressed file
      zipOutputStream.PutNextEntry (entry);

      //... Reading file into a buffer
      byte[] buffer = new byte[4096];

      using (FileStream fs = File.OpenRead (filePath))
      {
       StreamUtils.Copy (fs, zipOutputStream, buffer);
      }

      //... Terminate last entry
      zipOutputStream.CloseEntry ();
     }

     zipOutputStream.IsStreamOwner = true; // Makes the Close also Close the underlying stream
     zipOutputStream.Close ();
    }
   }

   //... Delete zipped files
   foreach (string path in filePaths)
   {
    // Deletion runs only after the archive is written; if any earlier step throws, no source file
    // is deleted.
    File.Delete (path);
   }

   return zipfileName;
  }
 }
}
