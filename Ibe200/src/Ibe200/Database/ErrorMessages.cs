/*
 * EEDM status strings that EdiMessageReceiver puts in requestStatus, and from there into the
 * receipt's request-status field. ProcessPgp reads the first four by name.
 */
using System;

namespace Ibe200.Database
{
  using Core;

  internal class ErrorMessages
  {
    /// <summary>
    /// Used whenever decryption throws, both for multipart/encrypted parts and for bare armored
    /// messages.
    /// </summary>
    public const String DecryptionError = "EEDM699: Decryption Error";
    public const String SignatureNotVerified = "EEDM604: The signature could not be verified.";
    public const String FileNotEncrypted = "EEDM602: File Not Encrypted.";
    public const String TransmissionNotSigned = "EEDM604: The transmission was not signed.";
    public const String InvalidReceiptSecuritySelection = "EEDM113: Invalid \"receipt-security-selection\"";
    public const String MissingFromIdentifier = "EEDM100: Missing \"from\" Common Code Identifier code";
    public const String MissingToIdentifier = "EEDM101: Missing \"to\" Common Code Identifier";
    public const String MissingInputFormat = "EEDM102: Missing input format";
    public const String MissingDataFile = "EEDM103: Missing data file";
  }
}
