using System;
using System.IO;
using System.Linq;
using Velderen.Common.FileSystem;
using Xunit;

namespace Velderen.Communications.Tests
{
    [Collection("Directory")]
    public class FtpTests
    {
        private readonly ConfiguredDirectory _directory;

        public FtpTests(ConfiguredDirectory directory)
        {
            _directory = directory;
            Assert.NotNull(directory.Ftp);
        }

        /// <summary>Random bytes holding CR LF pairs, which an ASCII transfer would change.</summary>
        internal static byte[] BinaryContent()
        {
            byte[] content = new byte[3000];
            new Random(6).NextBytes(content);
            content[10] = 13;
            content[11] = 10;
            return content;
        }

        [Fact]
        public void SendFile_OverFtp_ArrivesUnchangedUnderItsName()
        {
            byte[] content = BinaryContent();
            string file = Path.Combine(_directory.Server.Folder, "ftp-out.bin");
            File.WriteAllBytes(file, content);

            new MessagingManager().SendFile(new DicomAddress("REMOTE", "inbox", "ftp"), file, "order.bin");

            Assert.False(File.Exists(Path.Combine(_directory.Server.FtpFolder, "order.bin.tmp")));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_directory.Server.FtpFolder, "order.bin")));
        }

        [Fact]
        public void Send_MessageOverFtp_WaitsForTheConsumerToTakeItAndLogsOff()
        {
            byte[] content = BinaryContent();
            string arrived = Path.Combine(_directory.Server.FtpFolder, "message.bin");
            byte[] consumed = null;
            System.Threading.Tasks.Task consumer = System.Threading.Tasks.Task.Run(() =>
            {
                while (!File.Exists(arrived)) System.Threading.Thread.Sleep(100);
                consumed = File.ReadAllBytes(arrived);
                File.Delete(arrived);
            });

            new MessagingManager().Send("REMOTE", "inbox", "ftp", new DicomMessage<byte[]>(content) { FileName = "message.bin" });

            Assert.True(consumer.Wait(1000));
            Assert.Equal(content, consumed);
            Assert.DoesNotContain(System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(),
                c => c.RemoteEndPoint.Port == _directory.Server.FtpPort && c.State == System.Net.NetworkInformation.TcpState.Established);
        }

        [Fact]
        public void FtpClient_ListsDownloadsUploadsAppendsRenamesAndDeletes()
        {
            byte[] content = BinaryContent();
            string sub = LocalServers.UserFolder(Path.Combine(_directory.Server.FtpFolder, "sub"));
            File.WriteAllBytes(Path.Combine(sub, "remote.bin"), content);
            string local = Path.Combine(_directory.Server.Folder, "ftp-downloaded.bin");
            FTPClientnsoftware client = new FTPClientnsoftware("127.0.0.1", _directory.Server.FtpFolder, LocalServers.User, LocalServers.Password, _directory.Server.FtpPort, 10000);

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

        [Fact]
        public void FtpClient_UploadsAStreamIntoAFolderUnderItsName()
        {
            byte[] content = BinaryContent();
            string sub = LocalServers.UserFolder(Path.Combine(_directory.Server.FtpFolder, "streamed"));
            FTPClientnsoftware client = new FTPClientnsoftware("127.0.0.1", _directory.Server.FtpFolder, LocalServers.User, LocalServers.Password, _directory.Server.FtpPort, 10000);

            client.Login();
            client.Upload(new MemoryStream(content), "streamed/data.bin");
            client.Close();

            Assert.Equal(new[] { Path.Combine(sub, "data.bin") }, System.IO.Directory.GetFiles(sub));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(sub, "data.bin")));
        }

        [Fact]
        public void FtpClient_ResumesADownloadAfterThePartAlreadyHere()
        {
            byte[] content = BinaryContent();
            string sub = LocalServers.UserFolder(Path.Combine(_directory.Server.FtpFolder, "resumed"));
            File.WriteAllBytes(Path.Combine(sub, "remote.bin"), content);
            string local = Path.Combine(_directory.Server.Folder, "ftp-resumed.bin");
            File.WriteAllBytes(local, content.Take(1000).ToArray());
            FTPClientnsoftware client = new FTPClientnsoftware("127.0.0.1", _directory.Server.FtpFolder, LocalServers.User, LocalServers.Password, _directory.Server.FtpPort, 10000);

            client.Login();
            client.ChDir("resumed");
            client.Download("remote.bin", local, true);
            client.Close();

            Assert.Equal(content, File.ReadAllBytes(local));
        }

        [Theory]
        [InlineData(1000)]
        [InlineData(3000)]
        [InlineData(6000)]
        public void FtpClient_UploadsAStreamOverTheTmpLeftOfItsName(int leftLength)
        {
            byte[] content = BinaryContent();
            string sub = LocalServers.UserFolder(Path.Combine(_directory.Server.FtpFolder, "left" + leftLength));
            string left = Path.Combine(_directory.Server.Folder, "ftp-left" + leftLength + ".tmp");
            File.WriteAllBytes(left, content.Concat(content).Take(leftLength).ToArray());
            FTPClientnsoftware client = new FTPClientnsoftware("127.0.0.1", _directory.Server.FtpFolder, LocalServers.User, LocalServers.Password, _directory.Server.FtpPort, 10000);

            client.Login();
            client.Upload(left, "left" + leftLength + "/data.tmp", FileAction.Overwrite);
            client.Upload(new MemoryStream(content), "left" + leftLength + "/data.bin");
            client.Close();

            Assert.Equal(new[] { Path.Combine(sub, "data.bin") }, System.IO.Directory.GetFiles(sub));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(sub, "data.bin")));
        }

        [Fact]
        public void FtpClient_MakesADirectory()
        {
            FTPClientnsoftware client = new FTPClientnsoftware("127.0.0.1", _directory.Server.FtpFolder, LocalServers.User, LocalServers.Password, _directory.Server.FtpPort, 10000);

            client.Login();
            client.MkDir("made");
            client.Close();

            Assert.True(System.IO.Directory.Exists(Path.Combine(_directory.Server.FtpFolder, "made")));
        }
    }
}
