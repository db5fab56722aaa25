/*
 * Reuses DatiDocumento for contract references. Both constructors only hand off to the base and
 * add no fields of their own.
 */
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Body
{
    public class DatiContratto : DatiDocumento
    {
        public DatiContratto() { }
        public DatiContratto(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiContratto datiContratto) : base(datiContratto)
        {
        }
    }
}
