/*
 * Named integer error codes for the ASN.1 element classes, so callers can compare against a
 * constant instead of a bare number.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// Error codes used by the ASN.1 classes.
    /// </summary>
    internal class Asn1ErrorCodes
    {
        public const int ErrorCode143 = 143;

        public const int ErrorCode144 = 144;

        public const int ErrorCode221 = 221;

        /// <summary>
        /// Equals the literal 222 that the collection classes pass to EngineException when a child
        /// has the wrong type during Encode.
        /// </summary>
        public const int TypeValidationError = 222;

        public const int ErrorCode270 = 270;
        public const int ErrorCode271 = 271;

        public const int ErrorCode272 = 272;

        public const int ErrorCode273 = 273;

        public const int ErrorCode274 = 274;

        public const int ErrorCode275 = 275;

        public const int ErrorCode276 = 276;

        public const int ErrorCode279 = 279;

        public const int ErrorCode280 = 280;

        /// <summary>
        /// Has the same value as ErrorCode280, so the two cannot be told apart once an error is
        /// raised.
        /// </summary>
        public const int ErrorCode280Alias = 280;

        public const int ErrorCode281 = 281;

        public const int ErrorCode282 = 282;

        public const int ErrorCode283 = 283;

        /// <summary>
        /// Has the same value as ErrorCode283; a caller comparing codes sees one error for both
        /// names.
        /// </summary>
        public const int ErrorCode283Alias = 283;
        public const int ErrorCode284 = 284;
        public const int ErrorCode285 = 285;
        public const int ErrorCode286 = 286;
        public const int ErrorCode287 = 287;
        public const int ErrorCode288 = 288;
        public const int ErrorCode289 = 289;
        public const int ErrorCode290 = 290;
        public const int ErrorCode291 = 291;
        public const int ErrorCode292 = 292;

        public const int ErrorCode500 = 500;
    }
}
