using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static Velderen.LORVENIA.Common.Tests.TaskHost;

namespace Velderen.LORVENIA.Common.Tests
{
    /// <summary>
    /// The e-invoice actions that need no server; their KO reports go to the Out_Notification
    /// folder of NodeInfoRegistration.json.
    /// </summary>
    public class InvoiceActionTests : HostTest
    {
        /// <summary>
        /// Must stay a valid invoice, since the validate test expects it to pass.
        /// </summary>
        const string Invoice = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<p:FatturaElettronica versione=""FPR12"" xmlns:p=""http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2"">
  <FatturaElettronicaHeader>
    <DatiTrasmissione><IdTrasmittente><IdPaese>IT</IdPaese><IdCodice>01234567890</IdCodice></IdTrasmittente>
      <ProgressivoInvio>00001</ProgressivoInvio><FormatoTrasmissione>FPR12</FormatoTrasmissione><CodiceDestinatario>ABC1234</CodiceDestinatario></DatiTrasmissione>
    <CedentePrestatore><DatiAnagrafici><IdFiscaleIVA><IdPaese>IT</IdPaese><IdCodice>01234567890</IdCodice></IdFiscaleIVA>
      <Anagrafica><Denominazione>Venditore SRL</Denominazione></Anagrafica><RegimeFiscale>RF01</RegimeFiscale></DatiAnagrafici></CedentePrestatore>
    <CessionarioCommittente><DatiAnagrafici><CodiceFiscale>RSSMRA80A01H501U</CodiceFiscale>
      <Anagrafica><Denominazione>Cliente SPA</Denominazione></Anagrafica></DatiAnagrafici></CessionarioCommittente>
  </FatturaElettronicaHeader>
  <FatturaElettronicaBody>
    <DatiGenerali><DatiGeneraliDocumento><TipoDocumento>TD01</TipoDocumento><Divisa>EUR</Divisa><Data>2021-03-15</Data><Numero>FT-1</Numero></DatiGeneraliDocumento></DatiGenerali>
  </FatturaElettronicaBody>
</p:FatturaElettronica>";

        /// <summary>
        /// Runs before each test: the KO reports need an Out_Notification folder, which is created
        /// here so ReportedFiles can list it.
        /// </summary>
        public InvoiceActionTests()
        {
            WriteNodeInfoRegistration(new { FoldersOut = new[] { new { Type = "Out_Notification", ClientFolder = In("notifications") } } });
            Directory.CreateDirectory(In("notifications"));
        }

        /// <summary>
        /// The files listed in the one report of the notification folder.
        /// </summary>
        string[] ReportedFiles()
        {
            // Single makes the test fail when no report or more than one report was written.
            XDocument report = XDocument.Load(Assert.Single(Directory.GetFiles(In("notifications"), "report_submission_index_*.xml")));
            // Matched by local name so the report's namespace does not matter.
            return report.Descendants().Where(e => e.Name.LocalName == "File")
                .Select(f => f.Elements().Single(e => e.Name.LocalName == "Path").Value).ToArray();
        }

        [Fact]
        public void InvoiceValidateActionPassesTheGoodInvoicesAndReportsTheZippedRest()
        {
            string good = Touch("in/IT01_good.xml", Invoice);
            // Truncated XML must fail validation.
            string bad = Touch("in/IT01_bad.xml", "<p:FatturaElettronica");
            string other = Touch("in/readme.txt");

            Hashtable result = RunOne(Dir, TaskFile1("FeDrarimexInvoiceValidateAction", "KoFolder", In("ko_[NODE]")), "T",
                new Hashtable { { "FileNames", new[] { good, bad, other } } });

            // Only the valid invoice stays in FileNames; the rest are zipped into the KO folder
            // and deleted.
            Assert.Equal(new[] { good }, result["FileNames"]);
            string zip = Assert.Single(Directory.GetFiles(In("ko_TESTNODE"), "invoiceValidateKO_*.zip"));
            using (var archive = new ZipFile(zip))
                Assert.Equal(new[] { "IT01_bad.xml", "readme.txt" }, archive.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
            Assert.False(File.Exists(bad) || File.Exists(other));
            // The text file is zipped but not listed; the report names only the rejected invoice.
            Assert.Equal(new[] { "IT01_bad.xml" }, ReportedFiles());
        }

        [Fact]
        public void ManageSendResultActionSortsTheFilesAndReportsTheUnsentOnes()
        {
            string sent = Touch("out/sent.zip");
            string notSent = In("out", "notsent.zip");
            // notsent.zip has to be a real archive, because the report lists the entries inside it
            // rather than the zip name.
            using (var zip = new ZipOutputStream(File.Create(notSent)))
            {
                zip.PutNextEntry(new ZipEntry("IT01_2.xml"));
                // Only the entry name is checked below.
                zip.Write(new byte[] { 60, 97, 47, 62 }, 0, 4);
            }

            RunOne(Dir, TaskFile1("FeDrarimexManageSendResultAction", "OkFolder", In("ok"), "KoFolder", In("ko")), "T",
                new Hashtable { { "FileNames", new[] { sent } }, { "NotProcessedFileNames", new[] { notSent } } });

            Assert.True(File.Exists(In("ok", "sent.zip")));
            Assert.True(File.Exists(In("ko", "notsent.zip")));
            Assert.False(File.Exists(sent) || File.Exists(notSent));
            Assert.Equal(new[] { "IT01_2.xml" }, ReportedFiles());
        }
    }
}
