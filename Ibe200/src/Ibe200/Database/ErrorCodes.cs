/*
 * Holds two groups of numeric error codes: fixed constants from 10273 to 10289, and 23 mutable
 * static fields that SetOffsetEnabled shifts up or down by ErrorOffset as one set. Code that reads
 * the static fields gets whatever value they hold at that moment, because a toggle changes them
 * while the program runs; the constants never move. OffsetEnabled records which state the fields
 * are in, and SetOffsetEnabled is the method here that keeps the flag and the values in step.
 */
namespace Ibe200.Database
{
    internal class ErrorCodes
    {
        /// <summary>
        /// Added to or removed from every mutable code on a toggle; for example ErrorCode143 reads
        /// 143 while the offset is off and 10143 while it is on.
        /// </summary>
        public const int ErrorOffset = 10000;
        public const int ErrorCode10273 = 10273;
        /// <summary>
        /// Each code in this chain is one above the previous one, giving 10274, 10275 and 10276.
        /// </summary>
        public const int ErrorCode10274 = ErrorCode10273 + 1;
        public const int ErrorCode10275 = ErrorCode10274 + 1;
        public const int ErrorCode10276 = ErrorCode10275 + 1;
        public const int ErrorCode10283 = 10283;
        public const int ErrorCode10284 = ErrorCode10283 + 1;
        public const int ErrorCode10279 = 10279;
        /// <summary>
        /// Evaluates to 10280, the same number as ErrorCode10280B below, and the next line gives
        /// 10281, the same as ErrorCode10281B, so the A and B names compare equal.
        /// </summary>
        public const int ErrorCode10280A = ErrorCode10279 + 1;
        public const int ErrorCode10281A = ErrorCode10280A + 1;
        public const int ErrorCode10280B = 10280;
        public const int ErrorCode10281B = ErrorCode10280B + 1;
        public const int ErrorCode10282A = ErrorCode10281B + 1;
        /// <summary>
        /// Alias of ErrorCode10282A, so both are 10282.
        /// </summary>
        public const int ErrorCode10282B = ErrorCode10282A;
        public const int ErrorCode10285 = 10285;
        public const int ErrorCode10286 = ErrorCode10285 + 1;
        public const int ErrorCode10287 = ErrorCode10286 + 1;
        public const int ErrorCode10288 = ErrorCode10287 + 1;
        public const int ErrorCode10289 = ErrorCode10288 + 1;
        public static bool IsOffsetEnabled()
        {
            return OffsetEnabled;
        }
        /// <summary>
        /// The add branch and the subtract branch must name the same fields; a field listed in only
        /// one of them would drift by 10000 on each on-off cycle.
        /// </summary>
        public static void SetOffsetEnabled(bool enabled)
        {
            // Returning early when the state is unchanged keeps a repeated call from applying the
            // offset twice; two enable calls in a row would otherwise turn 143 into 20143.
            if (enabled == OffsetEnabled)
            {
                return;
            }
            OffsetEnabled = enabled;
            if (OffsetEnabled)
            {
                ErrorCode143 += ErrorOffset;
                ErrorCode191 += ErrorOffset;
                ErrorCode192 += ErrorOffset;
                ErrorCode193 += ErrorOffset;
                ErrorCode194 += ErrorOffset;
                ErrorCode195 += ErrorOffset;
                ErrorCode196 += ErrorOffset;
                ErrorCode197 += ErrorOffset;
                ErrorCode198 += ErrorOffset;
                ErrorCode199 += ErrorOffset;
                ErrorCode201 += ErrorOffset;
                ErrorCode202A += ErrorOffset;
                ErrorCode202B += ErrorOffset;
                ErrorCode203 += ErrorOffset;
                ErrorCode204 += ErrorOffset;
                ErrorCode220 += ErrorOffset;
                ErrorCode221 += ErrorOffset;
                ErrorCode222 += ErrorOffset;
                ErrorCode223 += ErrorOffset;
                ErrorCode228 += ErrorOffset;
                ErrorCode432 += ErrorOffset;
                ErrorCode501 += ErrorOffset;
                ErrorCode614 += ErrorOffset;
                return;
            }
            // Reached only when the flag has just turned off, which restores each field to its
            // starting value.
            ErrorCode143 -= ErrorOffset;
            ErrorCode191 -= ErrorOffset;
            ErrorCode192 -= ErrorOffset;
            ErrorCode193 -= ErrorOffset;
            ErrorCode194 -= ErrorOffset;
            ErrorCode195 -= ErrorOffset;
            ErrorCode196 -= ErrorOffset;
            ErrorCode197 -= ErrorOffset;
            ErrorCode198 -= ErrorOffset;
            ErrorCode199 -= ErrorOffset;
            ErrorCode201 -= ErrorOffset;
            ErrorCode202A -= ErrorOffset;
            ErrorCode202B -= ErrorOffset;
            ErrorCode203 -= ErrorOffset;
            ErrorCode204 -= ErrorOffset;
            ErrorCode220 -= ErrorOffset;
            ErrorCode221 -= ErrorOffset;
            ErrorCode222 -= ErrorOffset;
            ErrorCode223 -= ErrorOffset;
            ErrorCode228 -= ErrorOffset;
            ErrorCode432 -= ErrorOffset;
            ErrorCode501 -= ErrorOffset;
            ErrorCode614 -= ErrorOffset;
        }
        public ErrorCodes()
        {
        }
        public static int ErrorCode143 = 143;
        public static int ErrorCode191 = 191;
        public static int ErrorCode192 = 192;
        public static int ErrorCode193 = 193;
        public static int ErrorCode194 = 194;
        public static int ErrorCode195 = 195;
        public static int ErrorCode196 = 196;
        public static int ErrorCode197 = 197;
        public static int ErrorCode198 = 198;
        public static int ErrorCode199 = 199;
        public static int ErrorCode201 = 201;
        public static int ErrorCode202A = 202;
        public static int ErrorCode202B = 202;
        public static int ErrorCode203 = 203;
        public static int ErrorCode204 = 204;
        public static int ErrorCode220 = 220;
        public static int ErrorCode221 = 221;
        public static int ErrorCode222 = 222;
        public static int ErrorCode223 = 223;
        public static int ErrorCode228 = 228;
        public static int ErrorCode432 = 432;
        public static int ErrorCode501 = 501;
        public static int ErrorCode614 = 614;
        /// <summary>
        /// Assigning this field directly skips the shift in SetOffsetEnabled and leaves the codes
        /// out of step with the flag.
        /// </summary>
        public static bool OffsetEnabled = false;
    }
}
