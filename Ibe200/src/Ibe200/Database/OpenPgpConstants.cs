/*
 * Collects the named constants for the key database: numeric codes, small integer groups, default
 * file names and text formats, and byte arrays of algorithm and curve identifiers. Every member is
 * const or static, so there is no instance state, and everything is read as OpenPgpConstants.Name.
 * UserIdPacket2 appends the three preference arrays as defaults when a user id has no
 * certification, and writes the first hash entry into a new certification. In every numbered
 * group, the number in a member's name equals its value, whether the value is written in decimal
 * or in hex.
 */
namespace Ibe200.Database
{
    internal class OpenPgpConstants
    {
        /// <summary>
        /// Codes run from 100 to 146 with no gaps. The verification methods in this document throw
        /// EngineException with 119, the value of Code119, when a signature check fails. Because
        /// these are const, their values are compiled into the code that reads them, so a change
        /// takes effect only after that code is rebuilt.
        /// </summary>
        public const int Code100 = 100;
        public const int Code101 = 101;
        public const int Code102 = 102;
        public const int Code103 = 103;
        public const int Code104 = 104;
        public const int Code105 = 105;
        public const int Code106 = 106;
        public const int Code107 = 107;
        public const int Code108 = 108;
        public const int Code109 = 109;
        public const int Code110 = 110;
        public const int Code111 = 111;
        public const int Code112 = 112;
        public const int Code113 = 113;
        public const int Code114 = 114;
        public const int Code115 = 115;
        public const int Code116 = 116;
        public const int Code117 = 117;
        public const int Code118 = 118;
        public const int Code119 = 119;
        public const int Code120 = 120;
        public const int Code121 = 121;
        public const int Code122 = 122;
        public const int Code123 = 123;
        public const int Code124 = 124;
        public const int Code125 = 125;
        public const int Code126 = 126;
        public const int Code127 = 127;
        public const int Code128 = 128;
        public const int Code129 = 129;
        public const int Code130 = 130;
        public const int Code131 = 131;
        public const int Code132 = 132;
        public const int Code133 = 133;
        public const int Code134 = 134;
        public const int Code135 = 135;
        public const int Code136 = 136;
        public const int Code137 = 137;
        public const int Code138 = 138;
        public const int Code139 = 139;
        public const int Code140 = 140;
        public const int Code141 = 141;
        public const int Code142 = 142;
        public const int Code143 = 143;
        public const int Code144 = 144;
        public const int Code145 = 145;

        public const int Code146 = 146;

        public const string ProductVersionText = "IPWorks OpenPGP 2020";
        public const int NoneValue = 0;

        /// <summary>
        /// This is a .NET custom format: two-digit day, abbreviated month name, four-digit year,
        /// then 24-hour hours, minutes and seconds. MMM follows the culture used for formatting, so
        /// the output differs between cultures unless a fixed culture is passed.
        /// </summary>
        public const string DateFormatText = "dd-MMM-yyyy HH:mm:ss";

        public const string WildcardPattern = "*";

        /// <summary>
        /// Default file names for the public and secret keyrings.
        /// </summary>
        public const string PublicKeyringFile = "pubring.gpg";
        public const string SecretKeyringFile = "secring.gpg";

        /// <summary>
        /// The values 15 and 16 have no member in this group.
        /// </summary>
        public const int Kind0 = 0;
        public const int Kind1 = 1;
        public const int Kind2 = 2;
        public const int Kind3 = 3;
        public const int Kind4 = 4;

        public const int Kind5 = 5;
        public const int Kind6 = 6;
        public const int Kind7 = 7;
        public const int Kind8 = 8;
        public const int Kind9 = 9;
        public const int Kind10 = 0xA;

        public const int Kind11 = 0xB;
        public const int Kind12 = 0xC;
        public const int Kind13 = 0xD;
        public const int Kind14 = 14;
        public const int Kind17 = 0x11;
        public const int Kind18 = 0x12;
        public const int Kind19 = 19;
        public const int Kind20 = 20;

        /// <summary>
        /// The values 1, 8, 13, 14, 15, 17, 18 and 19 have no member in this group. Only the listed
        /// values are defined.
        /// </summary>
        public const int Mode0 = 0;
        public const int Mode2 = 2;
        public const int Mode3 = 3;
        public const int Mode4 = 4;
        public const int Mode5 = 5;
        public const int Mode6 = 6;
        public const int Mode7 = 7;
        public const int Mode9 = 9;
        public const int Mode10 = 0xA;
        public const int Mode11 = 0xB;
        public const int Mode12 = 0xC;
        public const int Mode16 = 0x10;
        public const int Mode20 = 20;
        public const int Mode21 = 21;
        public const int Mode22 = 22;
        public const int Mode23 = 0x17;
        public const int Mode24 = 0x18;
        public const int Mode25 = 0x19;
        public const int Mode26 = 0x1A;
        public const int Mode27 = 0x1B;
        public const int Mode28 = 0x1C;
        public const int Mode29 = 0x1D;
        public const int Mode30 = 0x1E;
        public const int Mode31 = 0x1F;
        public const int Mode32 = 0x20;
        public const int Mode33 = 0x21;

        public const int Flag0 = 0;
        public const int Flag1 = 1;
        public const int Flag2 = 2;
        public const int Flag16 = 0x10;
        public const int Flag17 = 17;
        public const int Flag18 = 18;
        public const int Flag19 = 19;
        public const int Flag24 = 24;
        public const int Flag25 = 25;
        public const int Flag31 = 31;
        public const int Flag32 = 32;
        public const int Flag40 = 40;
        public const int Flag48 = 48;
        public const int Flag64 = 64;
        public const int Flag80 = 80;

        /// <summary>
        /// The Tag, Usage, Status and Phase groups are declared as byte rather than int. Usage255
        /// is 0xFF, the largest byte value.
        /// </summary>
        public const byte Tag1 = 1;
        public const byte Tag2 = 2;
        public const byte Tag3 = 3;
        public const byte Tag8 = 8;
        public const byte Tag9 = 9;
        public const byte Tag10 = 10;
        public const byte Tag11 = 11;
        public const int Level7 = 7;

        public const byte Usage1 = 1;
        public const byte Usage2 = 2;
        public const byte Usage3 = 3;
        public const byte Usage16 = 16;
        public const byte Usage17 = 17;
        public const byte Usage18 = 18;
        public const byte Usage19 = 19;
        public const byte Usage22 = 22;
        public const byte Usage255 = 0xFF;

        public const int Limit5 = 5;

        public const byte Status0 = 0;
        public const byte Status1 = 1;
        public const byte Status2 = 2;
        public const byte Status3 = 3;
        public const byte Status4 = 4;
        public const byte Status7 = 7;
        public const byte Status8 = 8;
        public const byte Status9 = 9;
        public const byte Status10 = 10;

        public const int Width8 = 8;

        public const byte Phase0 = 0;
        public const byte Phase1 = 1;
        public const byte Phase2 = 2;
        public const byte Phase3 = 3;

        /// <summary>
        /// Callers depend on the order. UserIdPacket2 appends all seven entries as the default hash
        /// list and uses the first entry, 0x2, as the hash for a new certification, so reordering
        /// changes that default.
        /// </summary>
        public static byte[] HashAlgorithmIds = new byte[] { 0x2, 0x8, 0x9, 0xA, 0xB, 0x1, 0x3 };

        public static byte[] PublicKeyAlgorithmIds = new byte[] { 1, 0x10, 0x11, 0x13, 0x16 };

        /// <summary>
        /// UserIdPacket2 appends this array with a hard-coded count of 8, equal to its length.
        /// Adding or removing an entry requires changing that count as well.
        /// </summary>
        public static byte[] SymmetricAlgorithmIds = new byte[] { 0x3, 0x2, 0x9, 0x8, 0x7, 0x4, 0xA, 0x1 };

        /// <summary>
        /// This array is appended with a hard-coded count of 4. The trailing 0 is one of the four
        /// entries, not a terminator.
        /// </summary>
        public static byte[] CompressionAlgorithmIds = new byte[] { 0x1, 0x2, 0x3, 0 };

        /// <summary>
        /// Curve identifiers are kept as raw bytes, one array per curve. The dotted strings below
        /// are a separate textual form and are not derived from these arrays in this class.
        /// </summary>
        public static byte[] PrimeCurveOid = new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x3, 0x1, 0x7 };

        public static byte[] SecP384r1Oid = new byte[] { 0x2B, 0x81, 4, 0, 0x22 };

        public static byte[] SecP521r1Oid = new byte[] { 0x2B, 0x81, 4, 0, 35 };

        public static byte[] SecP256k1Oid = new byte[] { 0x2B, 0x81, 4, 0, 10 };

        public static byte[] Ed25519Oid = new byte[] { 0x2B, 6, 1, 4, 1, 0xDA, 0x47, 0xF, 1 };

        public static byte[] Curve25519Oid = new byte[]
        {
            43, 6, 1, 4, 1, 151, 85, 1, 5, 1
        };

        public const int Depth4 = 4;

        /// <summary>
        /// Dotted-decimal identifier text, for code that works with the textual form instead of the
        /// byte arrays.
        /// </summary>
        public const string EdDsaOidText = "1.3.6.1.4.1.11591.15.1";
        public const string CurveOidText = "1.3.6.1.4.1.3029.1.5.1";

        public const int Bit1 = 1;
        public const int Bit2 = 2;
        public const int Bit4 = 4;
        public const int Bit8 = 8;
        public const int Bit12 = 12;
        public const int Bit16 = 16;
        public const int Bit32 = 32;
        public const int Bit128 = 128;

        public const int Mark98 = 98;
        public const int Mark116 = 116;
        public const int Mark117 = 117;
        public const int Mark108 = 108;

        public const int Length5 = 5;

        public const int Field4 = 4;
        public const int Field8 = 8;

        public const int Field20 = 20;

        public const int Offset5 = 5;

        /// <summary>
        /// 131072 is 128 × 1024, and 1572864 is 12 × 131072, which is 1.5 × 1024 × 1024.
        /// </summary>
        public const int Limit131072 = 131072;
        public const int Limit1572864 = 1572864;

        public const int Depth8 = 8;

        public const int Field17 = 17;

        public const int Capacity5 = 5;

        public const int Index9 = 9;

        public const int Index10 = 10;

        /// <summary>
        /// Holds the same value as Limit131072, but the two are separate constants, so changing one
        /// does not change the other.
        /// </summary>
        public const int Limit131072Alt = 131072;

        /// <summary>
        /// The Choice, Pick, Rank, Sequence, Step and Grade groups each count up from 0. Their
        /// values overlap between groups, so a value alone does not show which group it came from.
        /// </summary>
        public const int Choice0 = 0;
        public const int Choice1 = 1;
        public const int Choice2 = 2;
        public const int Choice3 = 3;
        public const int Choice4 = 4;

        public const int Threshold11994318 = 11994318;

        public const int Toggle0 = 0;
        public const int Toggle1 = 1;

        public const int Pick0 = 0;

        public const int Pick1 = 1;
        public const int Pick2 = 2;
        public const int Pick3 = 3;

        public const int Rank0 = 0;

        public const int Rank1 = 1;
        public const int Rank2 = 2;
        public const int Rank3 = 3;
        public const int Span32 = 32;

        public const int Sequence0 = 0;
        public const int Sequence1 = 1;
        public const int Sequence2 = 2;
        public const int Sequence3 = 3;

        public const int Step0 = 0;
        public const int Step1 = 1;
        public const int Step2 = 2;

        public const int Grade0 = 0;
        public const int Grade1 = 1;
        public const int Grade2 = 2;

        public const int Mark99 = 99;
    }
}
