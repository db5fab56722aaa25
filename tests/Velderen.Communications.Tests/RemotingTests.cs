using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Xunit;

namespace Velderen.Communications.Tests
{
    [Collection("Directory")]
    public class RemotingTests
    {
        private readonly ConfiguredDirectory _directory;

        public RemotingTests(ConfiguredDirectory directory)
        {
            _directory = directory;
        }

        [Fact]
        public void SendFile_OverRemoting_ReachesTheListeningNodeInChunks()
        {
            byte[] content = new byte[70000];
            new Random(7).NextBytes(content);
            string file = Path.Combine(_directory.Server.Folder, "remoting-out.bin");
            File.WriteAllBytes(file, content);
            ConcurrentQueue<Tuple<string, IMessage>> received = new ConcurrentQueue<Tuple<string, IMessage>>();
            MessageHandler handler = (endpoint, message) => received.Enqueue(Tuple.Create(endpoint, message));

            // The receiving node as the agent's communication service opens it: its remoting endpoint listens.
            MessagingManager.ClearHandlers();
            MessagingManager.MessageReceivedEvent += handler;
            try
            {
                using (MessagingManager listener = new MessagingManager(Velderen.Communications.Directory.Directory.GetNode("REMOTE"), "DicomMessaging", "remoting"))
                {
                    listener.Listen();
                    new MessagingManager().SendFile(new DicomAddress("REMOTE", "DicomMessaging", "remoting"), file, "remote.bin");
                }
            }
            finally
            {
                MessagingManager.MessageReceivedEvent -= handler;
            }

            Assert.Equal(3, received.Count);
            Assert.All(received, r => Assert.Equal("DicomMessaging", r.Item1));
            Assert.All(received, r => Assert.Equal("NODE1", r.Item2.Sender));
            byte[] whole = new byte[content.Length];
            foreach (IMessage chunk in received.Select(r => r.Item2))
                Array.Copy((byte[])chunk.Body, 0, whole, chunk.ChunkInfo.ChunkOffset, ((byte[])chunk.Body).Length);
            Assert.Equal(content, whole);
        }
    }
}
