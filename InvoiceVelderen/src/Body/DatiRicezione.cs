/*
 * Wraps the library's receipt data by passing it to the DatiDocumento base constructor; no members
 * are added here.
 */
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali;
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Body
{
    public class DatiRicezione : InvoiceVelderen.Common.DatiDocumento
    {
        public DatiRicezione()
        {
        }

        public DatiRicezione(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiRicezione datiRicezione) : base(datiRicezione)
        {
        }
    }
}
