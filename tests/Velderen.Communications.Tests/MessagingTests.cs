using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;

namespace Velderen.Communications.Tests
{
    /// <summary>
    /// The directory stand-in on the port that App.config names, for the Directory facade, and the servers
    /// that its node REMOTE names, started when a test first asks for them. The tests that use them run one
    /// after the other.
    /// </summary>
    public class ConfiguredDirectory : IDisposable
    {
        public DirectoryStandIn Server = new DirectoryStandIn(18085);
        private FtpServer _ftp;
        private SshServer _ssh;

        public FtpServer Ftp { get { return _ftp ?? (_ftp = new FtpServer(Server.FtpPort, Server.FtpFolder)); } }
        public SshServer Ssh { get { return _ssh ?? (_ssh = new SshServer(Server.SshPort, Server.SftpFolder)); } }

        public void Dispose()
        {
            if (_ftp != null) _ftp.Dispose();
            if (_ssh != null) _ssh.Dispose();
            Server.Dispose();
            System.IO.Directory.Delete(Server.Folder, true);
        }
    }

    [CollectionDefinition("Directory")]
    public class DirectoryCollection : ICollectionFixture<ConfiguredDirectory>
    {
    }

    [Collection("Directory")]
    public class MessagingTests
    {
        private readonly ConfiguredDirectory _directory;

        public MessagingTests(ConfiguredDirectory directory)
        {
            _directory = directory;
        }

        [Fact]
        public void SendFile_ThroughFileHandler_ReachesTheListenersMessageReceived()
        {
            byte[] content = System.Text.Encoding.UTF8.GetBytes("hello from NODE1");
            string file = Path.Combine(_directory.Server.Folder, "report.txt");
            File.WriteAllBytes(file, content);
            IMessage received = null;
            ManualResetEvent arrived = new ManualResetEvent(false);

            using (MessagingManager listener = new MessagingManager("inbox", "filesystem"))
            {
                listener.MessageReceived += (sender, e) => { received = e.Message; arrived.Set(); };
                listener.Listen();

                new MessagingManager().SendFile(new DicomAddress("NODE1", "inbox", "filesystem"), file, "report.txt");

                Assert.True(arrived.WaitOne(20000), "no message received");
            }
            Assert.Equal(content, (byte[])received.Body);
            Assert.Equal("report.txt", received.FileName);
            Assert.Equal("NODE1", received.Sender);
        }

        /// <summary>A folder of the file handler holding one file that is no message.</summary>
        private string FolderWithAnotherObject(string name)
        {
            string folder = System.IO.Directory.CreateDirectory(Path.Combine(_directory.Server.Folder, name)).FullName;
            using (FileStream file = File.Create(Path.Combine(folder, "version.bin")))
                new BinaryFormatter().Serialize(file, new Version(1, 2));
            return folder;
        }

        [Fact]
        public void Listen_OnAFileHoldingAnotherObject_RefusesToReadItEachTime()
        {
            string folder = FolderWithAnotherObject("other-listen");

            using (MessagingManager listener = new MessagingManager("inbox", "filesystem"))
            {
                listener.LocalBinding.Address = folder;
                Assert.Throws<SerializationException>(() => listener.Listen());
                Assert.Throws<SerializationException>(() => listener.Listen());
            }
        }

        [Fact]
        public void Receive_OnAFileHoldingAnotherObject_RefusesToReadIt()
        {
            Node node = Velderen.Communications.Directory.Directory.GetNode("NODE1");
            node.GetDefaultEndPoint().GetDefaultBinding().Address = FolderWithAnotherObject("other-receive");

            using (MessagingManager receiver = new MessagingManager(node, "inbox", "filesystem"))
            {
                Assert.Throws<SerializationException>(() => receiver.Receive(1));
            }
        }

        [Fact]
        public void Receive_OnABindingWithNoFilter_TakesTheMessage()
        {
            Binding binding = new Binding(System.IO.Directory.CreateDirectory(Path.Combine(_directory.Server.Folder, "nofilter")).FullName, "filesystem");
            using (IMessageHandler handler = MessageHandlerFactory.Create(binding))
            {
                handler.Send(binding, new DicomMessage<byte[]>(new byte[] { 1 }) { FileName = "plain.bin" });
                Assert.Equal("plain.bin", handler.Receive(binding, 1).FileName);
            }
        }

        [Fact]
        public void Dispose_AfterListen_TakesNoMoreFiles()
        {
            Binding binding = new Binding(System.IO.Directory.CreateDirectory(Path.Combine(_directory.Server.Folder, "disposed")).FullName, "filesystem");
            IMessageHandler handler = MessageHandlerFactory.Create(binding);
            handler.Listen(binding);
            handler.Dispose();

            handler.Send(binding, new DicomMessage<byte[]>(new byte[] { 1 }) { FileName = "late.bin" });
            Thread.Sleep(3000);

            Assert.True(File.Exists(Path.Combine(binding.Address, "late.bin")));
        }

        [Fact]
        public void SendFile_OnABindingWithNoRetry_IsStillSent()
        {
            string file = Path.Combine(_directory.Server.Folder, "once.txt");
            File.WriteAllText(file, "sent once");
            // A folder of its own, so no listener of the other tests takes the message away.
            string folder = System.IO.Directory.CreateDirectory(Path.Combine(_directory.Server.Folder, "once")).FullName;
            Binding binding = MessagingManager.GetBinding("NODE1", "inbox", "filesystem");
            binding.Address = folder;
            binding.Retry = 0;

            new MessagingManager().SendFile(new DicomAddress("NODE1", "inbox", "filesystem"), file, "once.txt", null, null, null, binding);

            Assert.Single(System.IO.Directory.GetFiles(folder));
        }

        [Fact]
        public void SendFile_InCompressedChunks_IsPutBackTogether()
        {
            byte[] content = new byte[4500];
            new Random(5).NextBytes(content);
            string file = Path.Combine(_directory.Server.Folder, "big.bin");
            File.WriteAllBytes(file, content);
            ConcurrentBag<IMessage> chunks = new ConcurrentBag<IMessage>();
            ManualResetEvent complete = new ManualResetEvent(false);

            using (MessagingManager listener = new MessagingManager("packets", "filesystem"))
            {
                listener.MessageReceived += (sender, e) =>
                {
                    chunks.Add(e.Message);
                    if (chunks.Sum(c => ((byte[])c.Body).Length) == e.Message.ChunkInfo.TotalSize) complete.Set();
                };
                listener.Listen();

                new MessagingManager().SendFile(new DicomAddress("NODE1", "packets", "filesystem"), file, "big.bin");

                Assert.True(complete.WaitOne(20000), "chunks missing: " + chunks.Count);
            }
            Assert.Equal(5, chunks.Count);
            Assert.Single(chunks.Select(c => c.ChunkInfo.CorrelationId).Distinct());
            byte[] whole = new byte[content.Length];
            foreach (IMessage chunk in chunks)
            {
                byte[] body = (byte[])chunk.Body;
                Array.Copy(body, 0, whole, chunk.ChunkInfo.ChunkOffset, body.Length);
            }
            Assert.Equal(content, whole);
        }

        [Fact]
        public void Decompress_OfABodyHoldingAnotherObject_RefusesToReadIt()
        {
            DicomMessage<object> message = new DicomMessage<object>(new Version(1, 2));
            MessageCompressor.Compress(message);

            Assert.Throws<SerializationException>(() => MessageCompressor.Decompress(message));
        }
    }
}
