/*
 * Header representative: the constructor passes only the source's DatiAnagrafici to
 * RappresentanteFiscaleType, so a null source throws before any copying.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Header
{
    public class RappresentanteFiscale : InvoiceVelderen.Common.RappresentanteFiscaleType
    {
        public RappresentanteFiscale() { }

        public RappresentanteFiscale(FatturaElettronica.Common.RappresentanteFiscale rappresentanteFiscale) : base(rappresentanteFiscale.DatiAnagrafici) { }

    }
}
