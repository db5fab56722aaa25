using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Velderen.Communications.Tests
{
    [Collection("Directory")]
    public class HttpTests
    {
        private readonly ConfiguredDirectory _directory;

        public HttpTests(ConfiguredDirectory directory)
        {
            _directory = directory;
        }

        [Fact]
        public void SendFile_OverHttp_PostsEachFileAsFormDataUnderItsName()
        {
            ConcurrentQueue<Tuple<string, byte[]>> received = new ConcurrentQueue<Tuple<string, byte[]>>();
            byte[] content = FtpTests.BinaryContent();
            string file = Path.Combine(_directory.Server.Folder, "http-out.bin");
            File.WriteAllBytes(file, content);

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/upload/", _directory.Server.HttpPort));
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        received.Enqueue(ReadFilePart(context.Request));
                        context.Response.Close();
                    }
                });

                // More files than the default two connections per server.
                for (int i = 0; i < 3; i++)
                    new MessagingManager().SendFile(new DicomAddress("REMOTE", "inbox", "http"), file, "part" + i + ".bin");
            }

            Assert.Equal(new[] { "part0.bin", "part1.bin", "part2.bin" }, received.Select(r => r.Item1));
            Assert.All(received, r => Assert.Equal(content, r.Item2));
        }

        /// <summary>The file name and content of the one part of a multipart/form-data body.</summary>
        private static Tuple<string, byte[]> ReadFilePart(HttpListenerRequest request)
        {
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string text = Encoding.GetEncoding(28591).GetString(body.ToArray());
            string boundary = "--" + request.ContentType.Split('=')[1];
            int start = text.IndexOf("\r\n\r\n") + 4;
            int end = text.IndexOf("\r\n" + boundary + "--");
            return Tuple.Create(Regex.Match(text, "filename=\"([^\"]*)\"").Groups[1].Value, body.ToArray().Skip(start).Take(end - start).ToArray());
        }
    }
}
