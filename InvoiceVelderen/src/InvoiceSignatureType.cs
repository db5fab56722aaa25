/*
 * Names how an invoice is signed: Unsigned, which is the default value 0, or the XAdES or CAdES
 * format.
 */
namespace InvoiceVelderen
{
    public enum InvoiceSignatureType
    {
        Unsigned,
        XAdES,
        CAdES
    }
}
