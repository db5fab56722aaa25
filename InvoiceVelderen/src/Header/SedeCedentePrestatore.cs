/*
 * Concrete Località for CedentePrestatore's Sede; the base constructor copies all six fields.
 */
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Header
{
    public class SedeCedentePrestatore : Località
    {
        public SedeCedentePrestatore() { }
        public SedeCedentePrestatore(FatturaElettronica.Common.Località località) : base(località) { }

    }
}
