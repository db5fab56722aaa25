using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using System.IO;


namespace Velderen.Communications {
        /// <summary>
        /// Compresses a message body in place by binary-serializing it through a Deflate stream,
        /// and reverses this.
        /// </summary>
        public class MessageCompressor {

                public static void Compress(IMessage message) {
                        MemoryStream memStream = new MemoryStream();
                        DeflateStream df = new DeflateStream(memStream, CompressionMode.Compress);
                        IFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(df, message.Body);
                        // The Deflate stream must be closed before ToArray so its final block is
                        // flushed into the memory stream; ToArray still works on a closed
                        // MemoryStream.
                        df.Close();
                        memStream.Close();
                        message.Body = memStream.ToArray();
                        message.Compressed = true;
                }

                public static void Decompress(IMessage message)
                {
                        // Expects the body to be the byte array produced by Compress and
                        // deserializes it with MessageBinder's formatter.
                        MemoryStream ms = new MemoryStream(message.Body as byte[]);
                        ms.Seek(0, SeekOrigin.Begin);
                        DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress);
                        IFormatter formatter = MessageBinder.CreateFormatter();
                        message.Body = formatter.Deserialize(ds);
                        message.Compressed = false;
                        ms.Close();
                        ds.Close();
                }
        }
}
