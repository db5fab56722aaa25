/*
 * Wraps the library's purchase order data by passing it to the DatiDocumento base constructor; the
 * class declares no members of its own.
 */
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali;
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Body
{
    public class DatiOrdineAcquisto : InvoiceVelderen.Common.DatiDocumento
    {
        public DatiOrdineAcquisto()
        {
        }

        public DatiOrdineAcquisto(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiOrdineAcquisto datiOrdineAcquisto) : base(datiOrdineAcquisto)
        {
        }
    }
}
