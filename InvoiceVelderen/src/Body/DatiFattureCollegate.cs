/*
 * Wraps a linked-invoice reference as a DatiDocumento and adds nothing, so all fields come from
 * the base constructor.
 */
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Body
{
    public class DatiFattureCollegate : DatiDocumento
    {
        public DatiFattureCollegate() { }
        public DatiFattureCollegate(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiFattureCollegate datiFattureCollegate) : base(datiFattureCollegate)
        {
        }
    }
}
