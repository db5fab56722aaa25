using System;
using System.IO;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Velderen.Common.Caching;
using Velderen.Common.FileSystem;
using Velderen.Common.Helpers;
using Velderen.Datum.Encryption;
using Xunit;

namespace Velderen.Common.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ZipWithObFileGivesOnlyTheListedFiles()
        {
            using (var dir = new TempDirectory())
            {
                string zipFile = Path.Combine(dir.DirectoryPath, "batch.zip");
                using (var zip = new ZipOutputStream(File.Create(zipFile)))
                {
                    // The manifest names a.txt and b.txt only, so c.txt in the archive is not
                    // extracted, and the manifest itself is not written out.
                    foreach (var entry in new[] { new[] { "manifest.ob", "7;a.txt|||b.txt;end" }, new[] { "a.txt", "A" }, new[] { "b.txt", "B" }, new[] { "c.txt", "C" } })
                    {
                        zip.PutNextEntry(new ZipEntry(entry[0]));
                        byte[] data = Encoding.UTF8.GetBytes(entry[1]);
                        zip.Write(data, 0, data.Length);
                    }
                }

                string destination = Path.Combine(dir.DirectoryPath, "out");
                string[] files = ZipFileHelper.DecompressWithObFileSupport(zipFile, destination, FileAction.Overwrite);

                // The paths come back in manifest order, so files[1] is b.txt.
                Assert.Equal(new[] { Path.Combine(destination, "a.txt"), Path.Combine(destination, "b.txt") }, files);
                string[] written = Array.ConvertAll(Directory.GetFiles(destination), f => Path.GetFileName(f));
                Array.Sort(written);
                Assert.Equal(new[] { "a.txt", "b.txt" }, written);
                Assert.Equal("B", File.ReadAllText(files[1]));
            }
        }

        [Fact]
        public void CachedItemExpires()
        {
            // A 300 ms lifetime against a 500 ms sleep leaves a 200 ms margin for timer slack.
            CacheService.Add("item", 42, TimeSpan.FromMilliseconds(300));
            Assert.Equal(42, CacheService.GetData("item"));
            Thread.Sleep(500);
            Assert.False(CacheService.Contains("item"));
            // An expired item gives null rather than throwing.
            Assert.Null(CacheService.GetData("item"));
        }

        [Fact]
        public void AesRoundTrip()
        {
            string encrypted = AES_256.EncryptString("node password");
            // Two encryptions of the same text differ, yet each decrypts back. Compare decrypted
            // values, never ciphertexts.
            Assert.NotEqual(encrypted, AES_256.EncryptString("node password"));
            Assert.Equal("node password", AES_256.DecryptString(encrypted));
        }
    }
}
