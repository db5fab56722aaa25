/*
 * Cipher modes numbered 1 to 7; none is 0, so a default value matches no member.
 */
namespace Ibe200.Database
{
    public enum CipherMode2
    {
        CBC = 1,
        ECB = 2,
        OFB = 3,
        CFB = 4,
        CTS = 5,
        CTR = 6,
        XTS = 7,
    }
}
