/*
 * Stores one article code as a pair of CodiceTipo and CodiceValore, taken as-is from the library's
 * invoice-line article code.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Body
{
    public class CodiceArticolo
    {
        public CodiceArticolo()
        {

        }
        public CodiceArticolo(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiBeniServizi.CodiceArticolo codiceArticolo)
        {
            CodiceTipo = codiceArticolo.CodiceTipo;
            CodiceValore = codiceArticolo.CodiceValore;
        }

        [DataProperty(21)]
        public string CodiceTipo { get; set; }

        [DataProperty(27)]
        public string CodiceValore { get; set; }

    }
}
