/*
 * Represents a convention reference as a DatiDocumento. The converting constructor passes the
 * library object straight to the base, which does all the copying.
 */
using FatturaElettronica.Core;
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Body
{
    public class DatiConvenzione : DatiDocumento
    {
        public DatiConvenzione()
        { 
        
        }

        public DatiConvenzione(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiConvenzione datiConvenzione) : base(datiConvenzione)
        {
        }
    }
}
