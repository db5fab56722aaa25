/*
 * Converts a string to Base64 text and back. The UTF-8 bytes are gzipped, and a 4-byte prefix
 * holding the uncompressed byte count is placed before the gzip data. DecompressString reads that
 * prefix to size its output buffer, then inflates the rest.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Velderen.Common.LogParser {
    static class StringCompressor {
        public static string CompressString(string text) {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var ms = new MemoryStream();
            // leaveOpen is true so ms stays usable, and disposing the GZipStream writes the final
            // gzip block before ms is read.
            using (var zip = new GZipStream(ms, CompressionMode.Compress, true)) {
                zip.Write(buffer, 0, buffer.Length);
            }

            ms.Position = 0;
            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);

            byte[] gzBuffer = new byte[compressed.Length + 4];
            System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
            // The prefix holds the UTF-8 byte count, not the character count, in the byte order
            // BitConverter uses on this machine.
            System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
            return Convert.ToBase64String(gzBuffer);
        }

        public static string DecompressString(string compressedText) {
            byte[] gzBuffer = Convert.FromBase64String(compressedText);
            using (var ms = new MemoryStream()) {
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

                byte[] buffer = new byte[msgLength];

                ms.Position = 0;
                using (var zip = new GZipStream(ms, CompressionMode.Decompress)) {
                    int offset = 0;
                    int read;
                    // Read may return fewer bytes than requested, so the loop continues until
                    // msgLength bytes are read or the stream ends; any unfilled tail stays zero.
                    while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0) {
                        offset += read;
                    }
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }
    }
}
