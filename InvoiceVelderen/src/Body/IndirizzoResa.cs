/*
 * Wraps the library's IndirizzoResa by passing it to the Località base constructor; the class
 * declares no members of its own.
 */
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Body
{
    public class IndirizzoResa : InvoiceVelderen.Common.Località
    {
        public IndirizzoResa()
        {
        }

        public IndirizzoResa(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.IndirizzoResa indirizzoResa) : base(indirizzoResa)
        {
        }
    }
}
