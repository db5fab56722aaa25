// Stand-in for the FatturaElettronica library's Semplificata namespace (the library is not served):
// the simplified invoice (FSM10). InvoiceVelderen reads no member of it; it only unwraps a signed
// file into it and serializes it again, which writes back the element read.
namespace FatturaElettronica.Semplificata
{
    public class FatturaSemplificata : FatturaBase
    {
        public static FatturaSemplificata CreateInstance(Defaults.Instance instance)
        {
            return new FatturaSemplificata();
        }
    }
}
