using System.IO;
using System.Linq;
using Velderen.Common.FileSystem;
using Xunit;

namespace Velderen.Communications.Tests
{
    [Collection("Directory")]
    public class SftpTests
    {
        private readonly ConfiguredDirectory _directory;

        public SftpTests(ConfiguredDirectory directory)
        {
            _directory = directory;
            Assert.NotNull(directory.Ssh);
        }

        [Fact]
        public void SendFile_OverSftp_ArrivesUnchangedUnderItsName()
        {
            byte[] content = FtpTests.BinaryContent();
            string file = Path.Combine(_directory.Server.Folder, "sftp-out.bin");
            File.WriteAllBytes(file, content);

            new MessagingManager().SendFile(new DicomAddress("REMOTE", "inbox", "sftp"), file, "invoice.bin");

            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_directory.Server.SftpFolder, "invoice.bin")));
            Assert.False(File.Exists(Path.Combine(_directory.Server.SftpFolder, "invoice.bin.tmp")));
        }

        [Fact]
        public void SftpClient_ListsDownloadsUploadsAppendsRenamesAndDeletes()
        {
            byte[] content = FtpTests.BinaryContent();
            string sub = LocalServers.UserFolder(Path.Combine(_directory.Server.SftpFolder, "sub"));
            File.WriteAllBytes(Path.Combine(sub, "remote.bin"), content);
            string local = Path.Combine(_directory.Server.Folder, "sftp-downloaded.bin");
            SFTPClientnsoftware client = new SFTPClientnsoftware("127.0.0.1", LocalServers.User, LocalServers.Password, _directory.Server.SftpFolder,
                _directory.Server.SshPort, "Password", 10000, null, false, false);

            client.Login();
            client.ChDir("sub");
            Assert.Equal(new[] { "remote.bin" }, client.GetFileList("*.bin"));
            client.Download("remote.bin", local);
            client.Upload(local, "up.bin", FileAction.Overwrite);
            client.Upload(local, "up.bin", FileAction.Append);
            client.RenameRemoteFile("up.bin", "done.bin");
            client.DeleteRemoteFile("remote.bin");
            Assert.Equal(new[] { "done.bin" }, client.GetFileList("*.bin"));
            client.Close();

            Assert.Equal(content, File.ReadAllBytes(local));
            Assert.Equal(content.Concat(content), File.ReadAllBytes(Path.Combine(sub, "done.bin")));
        }
    }
}
