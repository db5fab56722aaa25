/*
 * Holds the byte prefix that SendAndParse detects and skips in response data.
 */
using static ibe200__QR;
using static ibe200__7Z;
using System.Diagnostics.CodeAnalysis;

namespace Ibe200.Database
{
  internal partial class ODataService : SenderBase {

    static byte[] _utf8Bom = new byte[] { 0xef, 0xbb, 0xbf };
  }
}
