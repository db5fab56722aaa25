/*
 * Builds an error notification for zip archives reported as not transferred and writes it as an
 * XML file. CreateNotificationFromZipFiles opens each archive with ExtractFilesFromZip and keeps
 * only the .xml entries. Each kept entry becomes a KO file result with its SHA-256 hash, while the
 * package result carries the caller's general message. A single timestamp taken at the start is
 * shared by the message id, the file name and every result. MultipleNotificationMakerManager
 * builds and serializes the notification, and the text is written under the given folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Velderen.Common.Helpers;
using Velderen.MultipleNotificationMaker;
using Velderen.MultipleNotificationMaker.Delivery.Models;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Velderen.LORVENIA.Common.Helpers
{
 public static class NotificationMaker
 {
  public static void CreateNotificationFromZipFiles (string nodeName, List<string> zipFilesInError, string rootPathReportSubmissionIndex, string generalMessage)
  {
   DateTime currentTime = DateTime.Now;
   // The id gives the time to ten-millionths of a second, so two calls in the same tick share the
   // id and therefore the output path.
   string messageId = currentTime.ToString ("yyyyMMddHHmmssfffffff");

   string pathNotification = Path.Combine (rootPathReportSubmissionIndex, "report_submission_index_" + messageId + ".xml");

   MultipleNotificationMakerManager multipleNotificationMakerManager = new MultipleNotificationMakerManager ();
   Guid pdvGuid = Guid.NewGuid ();

   PdVResult pdvResult = new PdVResult {
    ElaborationTime = currentTime,
    ReturnCode = ReturnCodeType.Error,
    ReturnString = "KO",
    ReturnErr = generalMessage,
    ReturnId = pdvGuid
   };

   List<PdvFileResult> pdvFilesResult = new List<PdvFileResult> ();

   // An empty list still produces a notification holding the KO package result and no file
   // entries.
   foreach (string filePath in zipFilesInError)
   {
    string fileName = new FileInfo (filePath).Name;
    Dictionary<string, byte[]> allFilesInError = ExtractFilesFromZip (filePath);

    foreach (var filePair in allFilesInError)
    {
     // The comparison ignores case, so .XML entries are kept too; only these reach the list, so
     // the MIME lookup below always returns application/xml here.
     if (!Path.GetExtension (filePair.Key).Equals (".xml", StringComparison.OrdinalIgnoreCase))
     {
      //... Skip every non-xml file
     }
     else
      pdvFilesResult.Add (new PdvFileResult {
       FileName = filePair.Key,
       MimeType = GetMimeTypeFromFileExtension (filePair.Key),
       Signed = false,
       Send = true,
       HashType = "SHA-256",
       HashValue = HashHelper.SHA256CheckSum (filePair.Value),
       ElaborationTime = currentTime,
       ReturnCode = ReturnCodeType.Error,
       ReturnString = "KO",
       ReturnErr = String.Format ("File non trasferito al server. (Backup file \"{0}\")", fileName),
       ReturnId = Guid.NewGuid (),
       ExerciseDate = new DateTime (currentTime.Year, 12, 31)
      });
    }
   }

   PdvPackageProcess pdvPackageProcess = new PdvPackageProcess {
    ImportedTime = currentTime,
    Origin = nodeName,
   };

   PdV pdv = multipleNotificationMakerManager.CreateMultipleNotification (messageId, pdvResult, pdvFilesResult, pdvPackageProcess);

   string notification = multipleNotificationMakerManager.GetNotificationSerialized (pdv);

   // WriteAllText creates or replaces the file, and the target folder must already exist.
   File.WriteAllText (pathNotification, notification);
  }

  /// <summary>
  /// Reads every non-directory entry of the archive fully into memory, keyed by its name inside the
  /// zip.
  /// </summary>
  internal static Dictionary<string,byte[]> ExtractFilesFromZip (string zipFilePath)
  {
   Dictionary<string, byte[]> allFilesInError = new Dictionary<string, byte[]> ();

   using (FileStream fsIn = File.OpenRead (zipFilePath))
   {
    using (ZipFile zf = new ZipFile (fsIn))
    {
     foreach (ZipEntry e in zf)
     {
      if (e.IsDirectory)
      {
       //... directories skip
      }
      else
      {
       //... get file content
       byte[] buffer = new byte[4096];
       Stream zipStream = zf.GetInputStream (e);

       MemoryStream memoryStream = new MemoryStream ();
       StreamUtils.Copy (zipStream, memoryStream, buffer);
       // The indexer is used instead of Add, so a repeated entry name keeps the last entry's bytes
       // rather than throwing.
       allFilesInError[e.Name] = memoryStream.ToArray ();
      }
     }
    }
   }

   return allFilesInError;
  }


  /// <summary>
  /// The extension is lowercased before matching, so ".PDF" maps like ".pdf"; an unknown or missing
  /// extension gives application/octet-stream.
  /// </summary>
  private static string GetMimeTypeFromFileExtension (string file)
  {
   switch (Path.GetExtension (file).ToLower ())
   {
    case ".xml":
     return "application/xml";

    case ".zip":
     return "application/zip";

    case ".pdf":
     return "application/pdf";

    case ".txt":
     return "text/plain";

    default:
     return "application/octet-stream";
   }
  }
 }
}
