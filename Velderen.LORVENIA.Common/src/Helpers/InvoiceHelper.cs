/*
 * Reads an invoice file into the InvoiceVelderen model and pulls a few header fields from it. It
 * detects test transmissions, falls back to a second reader when the seller's VAT code comes back
 * empty, and copies both parties' tax identifiers into a check result.
 */
using Velderen.LORVENIA.Common.Models;
using InvoiceVelderen;
using System;
using System.Linq;

namespace Velderen.LORVENIA.Common.Helpers
{
    public static class InvoiceHelper
    {
        /// <summary>
        /// True only when both IdPaese and IdCodice of the transmitter contain the text "COLLAUDO";
        /// one alone is not enough.
        /// </summary>
        public static bool isCollaudoInvoice(InvoiceVelderen.Invoice invoice)
        {
            return invoice.Header.DatiTrasmissione.IdTrasmittente.IdPaese.Contains("COLLAUDO") &&
                    invoice.Header.DatiTrasmissione.IdTrasmittente.IdCodice.Contains("COLLAUDO");
        }

        public static InvoiceVelderen.Invoice ReadInvoice(string filePath)
        {
            InvoiceVelderen.Invoice invoice = new InvoiceReader().Read(filePath);

            // An empty trimmed VAT code from the standard reader triggers a second full read of
            // the same file with ReadFSM10, and that result is returned as is.
            if (string.IsNullOrEmpty(invoice.Header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodiceTrim))
                invoice = new InvoiceReader().ReadFSM10(filePath);

            return invoice;
        }

        public static InvoiceXmlToCheckResult ReadMinimalDataFromInvoice(Invoice invoice)
        {
            // FatturaValidata is not set here and stays false. ContoTerzi is true only when
            // SoggettoEmittente equals "CC" exactly, case included.
            return new InvoiceXmlToCheckResult()
            {
                CedentePrestatorePIva = invoice.Header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodiceTrim,
                CedentePrestatoreCodiceFiscale = invoice.Header.CedentePrestatore.DatiAnagrafici.CodiceFiscaleTrim,
                CessionarioCommittentePIva = invoice.Header.CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA.IdCodiceTrim,
                CessionarioCommittenteCodiceFiscale = invoice.Header.CessionarioCommittente.DatiAnagrafici.CodiceFiscaleTrim,
                ContoTerzi = !string.IsNullOrEmpty(invoice.Header.SoggettoEmittente) && invoice.Header.SoggettoEmittente == "CC"
            };
        }
    }
}
