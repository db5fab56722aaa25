using System;
using System.Collections;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Velderen.Common.Helpers;
using Xunit;
using static Velderen.LORVENIA.Common.Tests.TaskHost;

namespace Velderen.LORVENIA.Common.Tests
{
    /// <summary>
    /// A work folder per test, removed afterwards.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder.
        /// </summary>
        protected readonly string Dir = NewWorkFolder();

        protected string Touch(string relativePath, string text = "x", int daysOld = 0)
        {
            string path = Path.Combine(Dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // A daysOld of zero keeps the current write time; a positive value backdates the file
            // for the age-based actions.
            if (daysOld > 0)
                File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
            return path;
        }

        protected string In(params string[] parts)
        {
            // With no parts, In returns the work folder itself.
            return Path.Combine(new[] { Dir }.Concat(parts).ToArray());
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a file still held open does not fail the test;
            // other errors still surface.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    public class FileActionTests : HostTest
    {
        [Fact]
        public void MoveFileActionMovesTheContextFilesIntoTheTrashFolder()
        {
            string a = Touch("in/a.txt");

            // [NODE] in a folder setting is replaced by the node name, TESTNODE in these runs.
            Hashtable result = RunOne(Dir, TaskFile1("MoveFileAction", "TrashDir", In("trash_[NODE]")), "T",
                new Hashtable { { "FileNames", new[] { a } } });

            Assert.Null(result["Exception"]);
            string moved = In("trash_TESTNODE", "a.txt");
            // FileNames is replaced by the new paths, so later actions work on the moved files.
            Assert.Equal(new[] { moved }, result["FileNames"]);
            Assert.True(File.Exists(moved));
            Assert.False(File.Exists(a));
        }

        [Fact]
        public void CopyFileActionCopiesAndKeepsTheSource()
        {
            string a = Touch("in/a.txt");

            // CopyFileAction reads its destination from the same TrashDir key as the move.
            Hashtable result = RunOne(Dir, TaskFile1("CopyFileAction", "TrashDir", In("copy")), "T",
                new Hashtable { { "FileNames", new[] { a } } });

            Assert.Equal(new[] { In("copy", "a.txt") }, result["FileNames"]);
            Assert.True(File.Exists(In("copy", "a.txt")));
            Assert.True(File.Exists(a));
        }

        [Fact]
        public void MoveContextFilesToFolderActionMovesTheFilesOfTheNamedKey()
        {
            string a = Touch("in/a.xml");

            // ContextKeyName selects which context entry supplies the files, here
            // NotProcessedFileNames instead of FileNames.
            RunOne(Dir, TaskFile1("MoveContextFilesToFolderAction", "ContextKeyName", "NotProcessedFileNames", "Folder", In("ko_[NODE]")), "T",
                new Hashtable { { "NotProcessedFileNames", new[] { a } } });

            Assert.True(File.Exists(In("ko_TESTNODE", "a.xml")));
            Assert.False(File.Exists(a));
        }

        [Fact]
        public void FilesGoFromTheClientFoldersToTheStandardFolders()
        {
            // Without FeFolderType the move uses only the In_Standard entry; nosdi is handled only
            // by the copy task.
            WriteNodeInfoRegistration(new
            {
                FoldersIn = new object[]
                {
                    new { Type = "In_Standard", ClientFolder = In("client"), StandardFolder = In("std") },
                    new { Type = "In_NoSdi", ClientFolder = In("nosdi"), StandardFolder = In("stdnosdi") }
                }
            });
            string a = Touch("client/a.xml");
            string b = Touch("client/sub/b.xml");
            string c = Touch("nosdi/c.xml");

            var results = Run(Dir, TaskFile(
                Task("Move", Action("MoveFilesToStandardFolderAction", "Recurse", "true")),
                Task("Copy", Action("CopyFilesToStandardFolderAction", "FeFolderType", "In_NoSdi"))), null, 60, "Move", "Copy");

            // Sorted because the listing order is not fixed; Recurse is what brings in sub/b.xml.
            Assert.Equal(new[] { a, b }, ((string[])results["Move"]["ClientFolderFileNames"]).OrderBy(f => f));
            // Files land under a node-name folder inside the standard folder, with subfolders
            // kept.
            Assert.True(File.Exists(In("std", "TESTNODE", "a.xml")));
            Assert.True(File.Exists(In("std", "TESTNODE", "sub", "b.xml")));
            Assert.False(File.Exists(a) || File.Exists(b));
            Assert.True(File.Exists(In("stdnosdi", "TESTNODE", "c.xml")));
            // The copy leaves the source in place, unlike the move.
            Assert.True(File.Exists(c));
        }

        [Fact]
        public void RenameWithNodeNameActionCopiesToTheNodeName()
        {
            string a = Touch("in/a.txt", "data");

            Hashtable result = RunOne(Dir, TaskFile1("RenameWithNodeNameAction", "CurrentDir", In("out")), "T",
                new Hashtable { { "FileNames", new[] { a } } });

            // One file still gets the counter: the node name plus ".000".
            Assert.Equal(new[] { In("out", "TESTNODE.000") }, result["FileNames"]);
            Assert.Equal("data", File.ReadAllText(In("out", "TESTNODE.000")));
            Assert.True(File.Exists(a));
        }

        [Fact]
        public void RenameWithNodeNameActionNumbersTheCopiesOfSeveralFiles()
        {
            string a = Touch("in/a.txt", "first");
            string b = Touch("in/b.txt", "second");

            Hashtable result = RunOne(Dir, TaskFile1("RenameWithNodeNameAction", "CurrentDir", In("out")), "T",
                new Hashtable { { "FileNames", new[] { a, b } } });

            // Numbers follow the order of FileNames: a gets .000 and b gets .001.
            Assert.Equal(new[] { In("out", "TESTNODE.000"), In("out", "TESTNODE.001") }, result["FileNames"]);
            Assert.Equal("first", File.ReadAllText(In("out", "TESTNODE.000")));
            Assert.Equal("second", File.ReadAllText(In("out", "TESTNODE.001")));
        }

        [Fact]
        public void RenameFilesViaTagActionRenamesByTheFormatTags()
        {
            Touch("in/a.txt");
            Touch("in/b.log");

            Hashtable result = RunOne(Dir, TaskFile1("RenameFilesViaTagAction",
                "CurrentDir", In("in"), "Filter", "*.txt", "Format", "[NODE][SEPARATOR][FILENAME]"), "T");

            Assert.Equal(new[] { In("in", "TESTNODE-a.txt") }, result["FileNames"]);
            // Ordinal order puts upper case first, so the renamed file sorts before b.log; the
            // *.txt filter left b.log untouched.
            Assert.Equal(new[] { "TESTNODE-a.txt", "b.log" }, Directory.GetFiles(In("in")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void OldFilesDirectoriesAndAgentLogsAreDeleted()
        {
            Touch("files/new.txt");
            string oldNested = Touch("files/sub/old.txt", daysOld: 5);
            Touch("dirs/new/x.txt");
            Touch("dirs/old/x.txt");
            // Set after the files are written, because creating x.txt would reset the folder's
            // write time.
            Directory.SetLastWriteTime(In("dirs", "old"), DateTime.Now.AddDays(-5));
            Touch("Logs/new.log");
            string oldLog = Touch("Logs/old.log", daysOld: 5);
            // Old but not .log, so the log cleanup must leave it.
            Touch("Logs/old.txt", daysOld: 5);

            Run(Dir, TaskFile(
                Task("Files", Action("DeleteOldFilesAction", "Folder", In("files"), "OlderThan", "2", "Recurse", "true")),
                Task("Dirs", Action("DeleteOldDirectorysAction", "Folder", In("dirs"), "OlderThan", "2")),
                Task("Logs", Action("DeleteOldLogAgentFilesAction", "OlderThan", "2"))), null, 60, "Files", "Dirs", "Logs");

            Assert.False(File.Exists(oldNested));
            Assert.True(File.Exists(In("files", "new.txt")));
            // The old folder goes together with its content.
            Assert.Equal(new[] { In("dirs", "new") }, Directory.GetDirectories(In("dirs")));
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(In("Logs", "new.log")) && File.Exists(In("Logs", "old.txt")));
        }

        [Fact]
        public void CompressFilesActionZipsTheOldFilesAndDeletesThem()
        {
            Touch("data/a.txt", "aa", daysOld: 3);
            Touch("data/sub/b.txt", "bb", daysOld: 3);
            // Younger than DaysOlderThan 1, so it stays out of the archive and is not deleted.
            Touch("data/new.txt");

            RunOne(Dir, TaskFile1("CompressFilesAction", "CurrentDir", In("data"), "Filter", "*.txt",
                "OutputFolder", In("zip"), "ArchiveName", "Archive_[NODE]", "DaysOlderThan", "1", "VerifyZip", "true"), "T");

            string zip = Assert.Single(Directory.GetFiles(In("zip")));
            // The archive name gets a suffix after the expanded [NODE].
            Assert.StartsWith("Archive_TESTNODE_", Path.GetFileName(zip));
            using (var archive = new ZipFile(zip))
                Assert.Equal(new[] { "a.txt", "sub/b.txt" }, archive.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
            // Archived files are deleted, including those in subfolders.
            Assert.Equal(new[] { In("data", "new.txt") }, Directory.GetFiles(In("data"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void CreateJsonIndexFileActionIndexesTheFilesWithTheirHashes()
        {
            string a = Touch("out/a.xml", "abc");

            Hashtable result = RunOne(Dir, TaskFile1("CreateJsonIndexFileAction", "Folder", In("out")), "T",
                new Hashtable { { "FileNames", new[] { a } } });

            var files = (string[])result["FileNames"];
            // The index file is appended after the data files, so with one input it is at index 1.
            Assert.Equal(2, files.Length);
            Assert.StartsWith(In("out", "TESTNODE_"), files[1]);
            JObject index = JObject.Parse(File.ReadAllText(files[1]));
            Assert.Equal("TESTNODE", (string)index["senderId"]);
            Assert.Equal("a.xml", (string)index["files"][0]["FileName"]);
            // Lowercased so the hash may be written in either case.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", ((string)index["files"][0]["Hash"]["FileHash"]).ToLowerInvariant());
        }

        [Fact]
        public void GetFilesFromNodeInfoRegistrationListsTheMatchingFilesOfTheFolder()
        {
            WriteNodeInfoRegistration(new { FoldersOut = new[] { new { Type = "Out_Export", ClientFolder = In("export") } } });
            string a = Touch("export/a.xml");
            Touch("export/b.txt");

            // The action is named by its full type name; FolderJsonPath selects the folder in the
            // JSON, and Filter is a regular expression, not a wildcard.
            Hashtable result = RunOne(Dir, TaskFile1("Velderen.TaskScheduler.Actions.GetFilesFromNodeInfoRegistration",
                "FolderJsonPath", "FoldersOut[0].ClientFolder", "Filter", @"\.xml$"), "T");

            Assert.Equal(new[] { a }, result["FileNames"]);
        }
    }
}
