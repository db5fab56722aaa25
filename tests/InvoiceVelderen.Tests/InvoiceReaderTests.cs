using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace InvoiceVelderen.Tests
{
    public class InvoiceReaderTests
    {
        [Fact]
        public void ReadsOrdinaryInvoiceWithTwoBodies()
        {
            Invoice invoice = new InvoiceReader().Read(Samples.Write(Samples.Ordinary(), "ordinary.xml"));

            Assert.Equal("ERP 1", invoice.SistemaEmittente);
            Assert.Equal("ABC1234", invoice.Header.DatiTrasmissione.CodiceDestinatario);
            Assert.Equal("01234567890", invoice.Header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice);
            Assert.Equal("Roma", invoice.Header.CedentePrestatore.Sede.Comune);
            Assert.Equal("Rossi", invoice.Header.Rappresentante.DatiAnagrafici.Anagrafica.Cognome);
            Assert.Equal("RSSMRA80A01H501U", invoice.Header.CessionarioCommittente.DatiAnagrafici.CodiceFiscale);
            Assert.Equal("05555555555", invoice.Header.CessionarioCommittente.RappresentanteFiscale.IdFiscaleIVA.IdCodice);
            Assert.Equal("CC", invoice.Header.SoggettoEmittente);

            Assert.Equal(2, invoice.Body.Count);
            var first = invoice.Body[0];
            var document = first.DatiGenerali.DatiGeneraliDocumento;
            Assert.Equal(new DateTime(2021, 3, 15), document.Data);
            Assert.Equal(1220.50m, document.ImportoTotaleDocumento);
            Assert.Equal(new[] { "Prima riga", "Seconda riga" }, document.Causale);
            Assert.Equal("A", document.DatiRitenuta.Single().CausalePagamento);
            Assert.Equal(new[] { 1, 2 }, first.DatiGenerali.DatiDDT.Single().RiferimentoNumeroLinea);

            var lines = first.DatiBeniServizi.DettaglioLinee;
            Assert.Equal(2, lines.Count);
            Assert.Equal("8001234567890", lines[0].CodiceArticolo.Single().CodiceValore);
            Assert.Equal(500.25m, lines[0].PrezzoUnitario);
            Assert.Equal(10.00m, lines[0].ScontoMaggiorazione.Single().Percentuale);
            Assert.Equal("N2", lines[1].Natura);
            Assert.Equal(new DateTime(2021, 3, 1), lines[1].AltriDatiGestionali.Single().RiferimentoData);
            Assert.Equal(1220.50m, first.DatiPagamento.Single().DettaglioPagamento.Single().ImportoPagamento);
            Assert.Equal("ciao", Encoding.ASCII.GetString(first.Allegati.Single().Attachment));

            var second = invoice.Body[1];
            Assert.Equal("NC-1", second.DatiGenerali.DatiGeneraliDocumento.Numero);
            Assert.Equal(2.20m, second.DatiBeniServizi.DatiRiepilogo.Single().Imposta);
            Assert.Empty(second.DatiPagamento);
        }

        [Fact]
        public void ReadsSimplifiedInvoiceAfterTheOrdinaryReadFindsNoSellerVat()
        {
            string path = Samples.Write(Samples.Simplified, "simplified.xml");
            var reader = new InvoiceReader();

            // The callers' fallback: the ordinary read does not fail, it only finds no seller VAT code.
            Assert.True(string.IsNullOrEmpty(reader.Read(path).Header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodiceTrim));

            Invoice invoice = reader.ReadFSM10(path);
            Assert.Equal("01234567890", invoice.Header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice);
            Assert.Equal("Bar Centrale", invoice.Header.CedentePrestatore.DatiAnagrafici.Anagrafica.Denominazione);
            Assert.Equal("RSSMRA80A01H501U", invoice.Header.CessionarioCommittente.DatiAnagrafici.CodiceFiscale);
            var body = invoice.Body.Single();
            Assert.Equal("TD07", body.DatiGenerali.DatiGeneraliDocumento.TipoDocumento);
            Assert.Equal(new DateTime(2021, 5, 2), body.DatiGenerali.DatiGeneraliDocumento.Data);
            Assert.Equal(122.00m, body.DatiBeniServizi.DatiRiepilogo.Single().ImponibileImporto);
            Assert.Equal(22.00m, body.DatiBeniServizi.DatiRiepilogo.Single().Imposta);
        }

        [Fact]
        public void ReadsSignedP7MInvoices()
        {
            string ordinary = Samples.SignP7M(Samples.Write(Samples.Ordinary(), "signed.xml"));
            Invoice invoice = new InvoiceReader().ReadSignedP7M(ordinary, validateSignature: true);
            Assert.Equal(2, invoice.Body.Count);
            Assert.Equal("01234567890", invoice.Header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice);

            string simplified = Samples.SignP7M(Samples.Write(Samples.Simplified, "signed-fsm.xml"));
            var reader = new InvoiceReader();
            using (Stream xml = reader.ReadSignedP7MFSM10(simplified))
                Assert.Equal("S-9", reader.ReadFSM10(xml).Body.Single().DatiGenerali.DatiGeneraliDocumento.Numero);
        }

        [Fact]
        public void TellsTheSignatureType()
        {
            string plain = Samples.Write(Samples.Ordinary(), "plain.xml");
            string xades = Samples.Write(Samples.Ordinary().Replace("</p:FatturaElettronica>",
                "<ds:Signature xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"/></p:FatturaElettronica>"), "xades.xml");
            string cades = Samples.SignP7M(Samples.Write(Samples.Ordinary(), "cades.xml"));

            Assert.Equal(InvoiceSignatureType.Unsigned, InvoiceReader.GetSignatureType(plain));
            Assert.Equal(InvoiceSignatureType.XAdES, InvoiceReader.GetSignatureType(xades));
            Assert.Equal(InvoiceSignatureType.CAdES, InvoiceReader.GetSignatureType(cades));
        }
    }
}
