using System.Collections.Generic;
using System.IO;
using System.Threading;
using Velderen.Common.Configuration;
using Velderen.Common.FileSystem;
using Velderen.Common.Helpers;
using Xunit;

namespace Velderen.Common.Tests
{
    public class WatchTests
    {
        [Fact]
        public void FolderWatchReportsCreatedAndRenamedFiles()
        {
            using (var dir = new TempDirectory())
            using (FileSystemWatch watch = FileWatchFactory.CreateFileSystemWatch(dir.DirectoryPath, "*.txt"))
            {
                var fired = new List<string>();
                var arrived = new AutoResetEvent(false);
                watch.EventFired += (sender, args) => { lock (fired) fired.Add(args.FileName); arrived.Set(); };
                watch.Enabled = true;

                string dropped = Path.Combine(dir.DirectoryPath, "a.txt");
                File.WriteAllText(dropped, "x");
                Assert.True(arrived.WaitOne(10000), "no event for the dropped file");

                string renamed = Path.Combine(dir.DirectoryPath, "b.txt");
                File.Move(dropped, renamed);
                Assert.True(SpinWait.SpinUntil(() => { lock (fired) return fired.Contains(renamed); }, 10000), "no event for the renamed file");
                Assert.Contains(dropped, fired);
                watch.Enabled = false;

                // Renames reported as such are matched against the filter.
                Assert.True(FileSystemWatch.MatchPattern("*.txt", renamed.ToUpperInvariant()));
                Assert.False(FileSystemWatch.MatchPattern("*.txt", Path.ChangeExtension(renamed, ".xml")));
            }
        }

        [Fact]
        public void PollingWatchWithSubdirectoriesReportsAFileCreatedInASubfolder()
        {
            using (var dir = new TempDirectory())
            {
                string sub = Path.Combine(dir.DirectoryPath, "sub");
                Directory.CreateDirectory(sub);
                using (FileSystemWatch watch = FileWatchFactory.CreateFileSystemWatch(dir.DirectoryPath, "*.txt", true,
                    WatcherChangeTypes.Created | WatcherChangeTypes.Changed | WatcherChangeTypes.Renamed, false, 0, true))
                {
                    var fired = new List<string>();
                    watch.EventFired += (sender, args) => { lock (fired) fired.Add(args.FileName); };
                    watch.Enabled = true;

                    string dropped = Path.Combine(sub, "a.txt");
                    File.WriteAllText(dropped, "x");
                    Assert.True(SpinWait.SpinUntil(() => { lock (fired) return fired.Contains(dropped); }, 10000), "no event for the file in the subfolder");
                    watch.Enabled = false;
                }
            }
        }

        [Fact]
        public void ConfigWatcherCallsTheHandlerWhenTheFileChanges()
        {
            using (var dir = new TempDirectory())
            {
                var config = new FileInfo(Path.Combine(dir.DirectoryPath, "service.config"));
                File.WriteAllText(config.FullName, "<configuration />");
                var changed = new ManualResetEvent(false);
                object reported = null;
                try
                {
                    ConfigWatcherHandler.AddFileToWatch(config, file => { reported = file; changed.Set(); });
                    File.AppendAllText(config.FullName, "<!-- edited -->");
                    Assert.True(changed.WaitOne(10000), "the handler was not called");
                    Assert.Equal(config.FullName, reported);
                }
                finally
                {
                    ConfigWatcherHandler.ClearFilesMonitored();
                }
            }
        }
    }
}
