/*
 * IdFiscaleIVA under a transmission-specific type; the constructor lets the base copy IdPaese and
 * IdCodice.
 */
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Header
{
    public class IdTrasmittente : IdFiscaleIVA
    {
        public IdTrasmittente() { }

        public IdTrasmittente(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.DatiTrasmissione.IdTrasmittente idTrasmittente) : base(idTrasmittente) { }
        
    }
}
