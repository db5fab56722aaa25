using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Velderen.MultipleNotificationMaker.Delivery.Models;
using Xunit;

namespace Velderen.MultipleNotificationMaker.Tests
{
    public class MultipleNotificationMakerManagerTests
    {
        [Fact]
        public void WritesTheNotificationOfAPackageWithTwoFilesAndReadsItBack()
        {
            DateTime time = new DateTime(2024, 3, 5, 14, 7, 9);
            var manager = new MultipleNotificationMakerManager();
            // ReturnString follows the code: "OK" for Ok, "KO" for anything else.
            PdvFileResult File(string name, ReturnCodeType code, string error) => new PdvFileResult
            {
                FileName = name, MimeType = "application/xml", HashType = "SHA-256", HashValue = "ab12", Send = true,
                ElaborationTime = time, ReturnCode = code, ReturnString = code == ReturnCodeType.Ok ? "OK" : "KO",
                ReturnErr = error, ReturnId = Guid.NewGuid(), ExerciseDate = new DateTime(2024, 12, 31)
            };

            // The folder is not created here, so SendMultipleNotification has to create it before
            // writing the file.
            string path = Path.Combine(Path.GetTempPath(), "PdVTest" + Guid.NewGuid().ToString("N"), "report.xml");
            // Saved and restored in finally, because the culture is per thread and would otherwise
            // carry over to later tests on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Finnish writes times as 14.07.09; the notification must not follow the machine's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                PdV pdv = manager.CreateMultipleNotification("20240305140709", new PdVResult
                {
                    ElaborationTime = time, ReturnCode = ReturnCodeType.Error, ReturnString = "KO", ReturnErr = "a<b>&c", ReturnId = Guid.NewGuid()
                }, new[] { File("IT01_1.xml", ReturnCodeType.Error, "File <x> & y"), File("IT01_2.xml", ReturnCodeType.Ok, "") },
                new PdvPackageProcess { ImportedTime = time, Origin = "NODE1" });
                manager.SendMultipleNotification(pdv, path);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            byte[] bytes = System.IO.File.ReadAllBytes(path);
            // The file starts with the UTF-8 BOM (EF BB BF) followed directly by '<', with nothing
            // before the declaration.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'<' }, bytes.Take(4).ToArray());
            var xml = new XmlDocument();
            xml.Load(path);
            XmlElement root = xml.DocumentElement;
            Assert.Equal("PdV", root.Name);
            Assert.Equal("1.0.0", root.GetAttribute("version"));
            // Version is the only attribute, so the root carries no namespace declarations.
            Assert.Equal(1, root.Attributes.Count);
            // The child order is fixed: one FileGroup per file, in input order.
            Assert.Equal(new[] { "SelfDescription", "VdV", "FileGroup", "FileGroup", "Process" },
                root.ChildNodes.Cast<XmlNode>().Select(n => n.Name));

            Assert.Equal("FTV", root.SelectSingleNode("VdV/VdVGroup/ID").InnerText);
            Assert.Equal("99", root.SelectSingleNode("VdV/MoreInfo/Result/ReturnCode").InnerText);
            Assert.Equal("a<b>&c", root.SelectSingleNode("VdV/MoreInfo/Result/ReturnErr").InnerText);
            // Computed rather than written out, because zzz gives the machine's own UTC offset;
            // the invariant format keeps the colons, e.g. 14:07:09+01:00.
            Assert.Equal(time.ToString("yyyy-MM-dd'T'HH':'mm':'sszzz", CultureInfo.InvariantCulture),
                root.SelectSingleNode("Process/TimeReference/TimeInfo").InnerText);
            // The package process's Origin is written as IpSource.
            Assert.Equal("NODE1", root.SelectSingleNode("Process/MoreInfo/IpSource").InnerText);

            XmlNodeList groups = root.SelectNodes("FileGroup");
            Assert.Equal("IT01_1.xml", groups[0].SelectSingleNode("File/Path").InnerText);
            Assert.Equal("ab12", groups[0].SelectSingleNode("File/Hash/Value").InnerText);
            Assert.Equal("File <x> & y", groups[0].SelectSingleNode("File/MoreInfo/Result/ReturnErr").InnerText);
            // The group-level result follows the code of its file.
            Assert.Equal("99", groups[0].SelectSingleNode("MoreInfo/Result/ReturnCode").InnerText);
            Assert.Equal("IT01_2.xml", groups[1].SelectSingleNode("File/Path").InnerText);
            Assert.Equal("00", groups[1].SelectSingleNode("File/MoreInfo/Result/ReturnCode").InnerText);
            // ExerciseDate is written without a time part.
            Assert.Equal("2024-12-31", groups[1].SelectSingleNode("MoreInfo/ExerciseDate").InnerText);

            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }
}
