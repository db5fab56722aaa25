/*
 * Holds the validation flag, both parties' VAT and tax codes, and the ContoTerzi flag read from an
 * invoice header.
 */
namespace Velderen.LORVENIA.Common.Models
{
    public class InvoiceXmlToCheckResult
    {
        public bool FatturaValidata { get; set; }
        public string CedentePrestatorePIva { get; set; }
        public string CedentePrestatoreCodiceFiscale { get; set; }
        public string CessionarioCommittentePIva { get; set; }
        public string CessionarioCommittenteCodiceFiscale { get; set; }
        public bool ContoTerzi { get; set; }
    }
}
