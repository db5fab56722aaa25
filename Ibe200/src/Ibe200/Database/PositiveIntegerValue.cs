/*
 * Adds nothing to Asn1OctetContent; it only gives the type its own name.
 */
namespace Ibe200.Database
{
    internal class PositiveIntegerValue : Asn1OctetContent
    {
        public PositiveIntegerValue() : base()
        {
        }
    }
}
