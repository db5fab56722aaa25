/*
 * Defines a flat set of integer code constants that other code refers to by name instead of by
 * literal number. Each constant's value is the number in its name, and the class holds only these
 * compile-time constants, with no state or behaviour.
 */
using System; //Core system functions

namespace Ibe200.Database
{
	/// <summary>
	/// Has no access modifier, so it is internal: only code in this assembly can reach these
	/// constants. Being const, each value is copied into the calling code at compile time.
	/// </summary>
	class CodeTable
	{
		/// <summary>
		/// The 500-range entries skip numbers, so a value absent from this list has no named
		/// constant here.
		/// </summary>
		public const int Code501 = 501;
		public const int Code502 = 502;
		public const int Code511 = 511;
		public const int Code521 = 521;
		public const int Code522 = 522;
		public const int Code523 = 523;
		public const int Code524 = 524;
		public const int Code525 = 525;
		public const int Code531 = 531;
		public const int Code532 = 532;
		public const int Code533 = 533;
		/// <summary>
		/// The 600-range entries are split across several places in the list, so check the whole
		/// class before adding a number, to avoid declaring the same value twice by accident.
		/// </summary>
		public const int Code600 = 600;
		public const int Code601 = 601;
		public const int Code602 = 602;
		public const int Code611 = 611;
		public const int Code612 = 612;
		public const int Code613 = 613;
		public const int Code614 = 614;
		public const int Code615 = 615;
		public const int Code621 = 621;
		public const int Code622 = 622;
		/// <summary>
		/// These B-suffixed names repeat the values of Code611 to Code615 exactly. A comparison
		/// against either name matches the same code, and a switch on an int cannot have case
		/// labels for both names.
		/// </summary>
		public const int Code611B = 611;
		public const int Code612B = 612;
		public const int Code613B = 613;
		public const int Code614B = 614;
		public const int Code615B = 615;
		public const int Code616 = 616;
		public const int Code617 = 617;
		/// <summary>
		/// Code619 comes before Code618, and entries are not kept in numeric order, so search by
		/// value rather than by position.
		/// </summary>
		public const int Code619 = 619;
		public const int Code618 = 618;
		public const int Code701 = 701;
		public const int Code702 = 702;
		public const int Code703 = 703;
		public const int Code704 = 704;
		public const int Code705 = 705;
		public const int Code711 = 711;
		public const int Code712 = 712;
		/// <summary>
		/// Carries the same value as Code712, like the 611B to 615B names above.
		/// </summary>
		public const int Code712B = 712;
		public const int Code721 = 721;
		public const int Code731 = 731;
		public const int Code732 = 732;
		public const int Code733 = 733;
		public const int Code734 = 734;
		public const int Code741 = 741;
		public const int Code751 = 751;
		public const int Code761 = 761;
		public const int Code762 = 762;
		public const int Code771 = 771;
		public const int Code772 = 772;
		public const int Code773 = 773;
		public const int Code774 = 774;
		public const int Code775 = 775;
		public const int Code776 = 776;
		public const int Code777 = 777;
		public const int Code778 = 778;
		public const int Code801 = 801;
		public const int Code901 = 901;
		public const int Code902 = 902;
		public const int Code903 = 903;
		public const int Code904 = 904;
		/// <summary>
		/// Thousand-range codes are scattered through the list.
		/// </summary>
		public const int Code1001 = 1001;
		public const int Code1002 = 1002;
		public const int Code1101 = 1101;
		/// <summary>
		/// These 650 and 660 values sit after the 1101 entry, not beside the other 600-range codes.
		/// </summary>
		public const int Code651 = 651;
		public const int Code661 = 661;
		public const int Code662 = 662;
		public const int Code663 = 663;
		public const int Code664 = 664;
		public const int Code665 = 665;
		public const int Code666 = 666;
		public const int Code667 = 667;
		/// <summary>
		/// Consecutive run from 3000 to 3010 with no gaps.
		/// </summary>
		public const int Code3000 = 3000;
		public const int Code3001 = 3001;
		public const int Code3002 = 3002;
		public const int Code3003 = 3003;
		public const int Code3004 = 3004;
		public const int Code3005 = 3005;
		public const int Code3006 = 3006;
		public const int Code3007 = 3007;
		public const int Code3008 = 3008;
		public const int Code3009 = 3009;
		public const int Code3010 = 3010;
		public const int Code4000 = 4000;
		public const int Code4001 = 4001;
		public const int Code4002 = 4002;
		public const int Code1201 = 1201;
		/// <summary>
		/// This three-digit value sits between 1201 and 1202; it is the only 400-range code in the
		/// class.
		/// </summary>
		public const int Code432 = 432;
		public const int Code1202 = 1202;
		public const int Code1203 = 1203;
		public const int Code1204 = 1204;
		public const int Code1205 = 1205;
		public const int Code1206 = 1206;
		public const int Code1207 = 1207;
		public const int Code1208 = 1208;
		public const int Code1209 = 1209;
		public const int Code1210 = 1210;
		public const int Code1211 = 1211;
		public const int Code1212 = 1212;
		public const int Code1213 = 1213;
		public const int Code1214 = 1214;
		public const int Code1215 = 1215;
		public const int Code1216 = 1216;
		public const int Code1217 = 1217;
		public const int Code1218 = 1218;
		public const int Code1219 = 1219;
		public const int Code1220 = 1220;
		public const int Code1221 = 1221;
		public const int Code1222 = 1222;
		public const int Code1223 = 1223;
		public const int Code1224 = 1224;
		public const int Code1225 = 1225;
		public const int Code1226 = 1226;
		public const int Code1227 = 1227;
		public const int Code1228 = 1228;
		public const int Code1229 = 1229;
		public const int Code1230 = 1230;
		public const int Code1231 = 1231;
		public const int Code1232 = 1232;
		public const int Code1233 = 1233;
		public const int Code1234 = 1234;
		public const int Code1235 = 1235;
		public const int Code1236 = 1236;
		public const int Code1237 = 1237;
		public const int Code1238 = 1238;
		public const int Code1239 = 1239;
		public const int Code1240 = 1240;
		public const int Code1241 = 1241;
		public const int Code1242 = 1242;
		public const int Code1243 = 1243;
		public const int Code1244 = 1244;
		public const int Code1245 = 1245;
		public const int Code1246 = 1246;
		public const int Code1247 = 1247;
		/// <summary>
		/// The 670 values come last, after the 1200 run.
		/// </summary>
		public const int Code670 = 670;
		public const int Code671 = 671;
		public const int Code672 = 672;
	} //CodeTable
} //Ibe200.Database
