using System.IO;
using Velderen.Common.FileSystem;
using Velderen.Common.Helpers;
using Xunit;

namespace Velderen.Common.Tests
{
    public class FileSystemHelperTests
    {
        /// <summary>
        /// Moves "new" onto a target holding "old" and checks where each content ends up.
        /// </summary>
        [Theory]
        [InlineData(FileAction.Overwrite, "replaced")]
        [InlineData(FileAction.Copy, "copied")]
        [InlineData(FileAction.Append, "appended")]
        [InlineData(FileAction.None, "refused")]
        [InlineData(FileAction.Rename, "numbered")]
        [InlineData(FileAction.Safe, "numbered")]
        [InlineData(FileAction.AppendCurrentTime, "timed")]
        public void MoveFileAppliesTheCollisionPolicy(FileAction action, string outcome)
        {
            using (var dir = new TempDirectory())
            {
                string source = Path.Combine(dir.DirectoryPath, "in", "data.csv");
                string target = Path.Combine(dir.DirectoryPath, "out", "data.csv");
                Directory.CreateDirectory(Path.GetDirectoryName(source));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllText(source, "new");
                File.WriteAllText(target, "old");

                // With None an existing target is not replaced: the move throws an IOException and
                // leaves both files.
                if (outcome == "refused")
                    Assert.ThrowsAny<IOException>(() => FileSystemHelper.MoveFile(source, target, action));
                else
                    FileSystemHelper.MoveFile(source, target, action);

                // Listed once, right after the move, for the count check at the end.
                string[] outFiles = Directory.GetFiles(Path.GetDirectoryName(target));
                // The source survives only a Copy or a refused move.
                Assert.Equal(outcome == "refused" || outcome == "copied", File.Exists(source));
                switch (outcome)
                {
                    case "replaced":
                    case "copied":
                        Assert.Equal("new", File.ReadAllText(target));
                        break;
                    case "appended":
                        Assert.Equal("oldnew", File.ReadAllText(target));
                        break;
                    case "refused":
                        Assert.Equal("old", File.ReadAllText(target));
                        break;
                    case "numbered":
                        Assert.Equal("old", File.ReadAllText(target));
                        // Rename and Safe keep the target and write the new content under the base
                        // name with a three-digit counter starting at 000 in place of the
                        // extension.
                        Assert.Equal("new", File.ReadAllText(Path.Combine(Path.GetDirectoryName(target), "data.000")));
                        break;
                    case "timed":
                        Assert.Equal("old", File.ReadAllText(target));
                        string timed = Assert.Single(outFiles, f => f != target);
                        // AppendCurrentTime keeps the target and inserts an underscore and 17
                        // digits before the extension.
                        Assert.Matches(@"data_\d{17}\.csv$", timed);
                        Assert.Equal("new", File.ReadAllText(timed));
                        break;
                }
                // Overwrite, Copy, Append and None leave one file in the target folder. The other
                // policies add a second one.
                Assert.Equal(outcome == "replaced" || outcome == "copied" || outcome == "appended" || outcome == "refused" ? 1 : 2, outFiles.Length);
            }
        }

        /// <summary>
        /// Each wildcard of the rename pattern takes the text of the matching one; the rest of the name stays.
        /// </summary>
        [Theory]
        [InlineData("note.txt", "*.txt", "*.bak", "note.bak")]
        [InlineData("IT01234_00001.xml", "_?????.xml", "_?????.p7m", "IT01234_00001.p7m")]
        public void ComputeFileNameOnPatternFillsTheWildcards(string fileName, string matchPattern, string replacementPattern, string expected)
        {
            // "_?????.xml" matches the end of the name, so the five ? take "00001" into
            // "_00001.p7m", and "IT01234" before the match stays.
            Assert.Equal(expected, FileSystemHelper.ComputeFileNameOnPattern(fileName, matchPattern, replacementPattern));
        }
    }
}
