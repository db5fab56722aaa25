/*
 * Decrypts a CMS enveloped message that arrives in chunks, possibly PEM-wrapped or Base64 text,
 * and writes the plaintext to an IBlockWriter. TransformInput unwraps and decodes each chunk and
 * feeds it, together with any unparsed bytes from the previous call, to a ContentInfo parser that
 * is built around this instance. Encrypted content reaches Write, the IBlockSink entry point. On
 * its first call, Write picks the RecipientInfo that matches a configured certificate, unwraps the
 * content key with RSA, and builds a CBC decryptor. Finish flushes any buffered input and decrypts
 * the final padded block, so it must come after all TransformInput calls.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.IO;
using Core;
using Ibe200.Database;

namespace Ibe200.Database
{
internal class CmsDecryptStream : IBlockSink
{
  /// <summary>
  /// Number of leading bytes collected before deciding whether undecorated input is Base64 text or
  /// binary DER.
  /// </summary>
  private const int DetectionBufferSize = 512;

  
  /// <summary>
  /// Optional callback target for per-recipient header reports and detailed match-failure errors;
  /// every use is null-checked.
  /// </summary>
  private IBasicEvents events = null;


  /// <summary>
  /// Maps dotted attribute OIDs to short distinguished-name labels such as "CN" and "OU"; filled in
  /// by the constructor.
  /// </summary>
  protected internal System.Collections.Hashtable oidNames = new System.Collections.Hashtable();



  
  /// <summary>
  /// Receives decrypted plaintext. Segments from DecryptBlocks are written with the final flag
  /// false, and the single segment from Finish with true.
  /// </summary>
  private IBlockWriter output;

  /// <summary>
  /// Incremental parser for the outer structure; it keeps its own state between Parse calls and
  /// exposes the parsed bundle through Content.
  /// </summary>
  private ContentInfo contentInfo;
  private ICryptoTransform decryptor = null;
  /// <summary>
  /// pendingBlock holds the last ciphertext block (pendingLength bytes of it) back from
  /// TransformBlock, so that TransformFinalBlock can remove the PKCS7 padding.
  /// </summary>
  private int pendingLength = 0;
  private byte[] pendingBlock = null;
  /// <summary>
  /// Bytes that ContentInfo.Parse did not consume yet; they are prepended to the next decoded
  /// chunk.
  /// </summary>
  private byte[] leftover = new byte[0];
  /// <summary>
  /// Encrypted content is collected here until it would reach 64 KiB, so that TransformBlock runs
  /// on large spans rather than on each small Write.
  /// </summary>
  private byte[] inputBuffer = new byte[65536];
  private int inputLength = 0;

  /// <summary>
  /// Candidate decryption certificates. The constructor adds the first one and AddRecipient adds
  /// more; recipient matching searches them in insertion order.
  /// </summary>
  private Core.ObjectList certificates = new Core.ObjectList(); // of CertificateHandle
  /// <summary>
  /// Non-null once the input is known to be Base64, either from a PEM end marker or from text
  /// sniffing. After that, every later chunk is decoded through it.
  /// </summary>
  private Base64Decoder base64Decoder = null;

  /// <summary>
  /// firstPass stays true until the encoding has been decided. detectionBuffer is set to null once
  /// its bytes have been handed on, and later calls check it for null.
  /// </summary>
  private bool firstPass = true;
  private ByteBuffer detectionBuffer = new ByteBuffer();
  private PemReader pemReader = new PemReader();

  private string contentAlgorithm;
  private string keyEncryptionAlgorithm;


  /// <summary>
  /// Optional override certificates. When set, their issuer, serial and key identifier are used for
  /// matching in place of the certificate list. The primary one takes precedence.
  /// </summary>
  private string recipientCertPrimary = "";
  private string recipientCertSecondary = "";

  /// <summary>
  /// allowFallbackKey enables the random-key path in InitializeDecryptor when RSA PKCS#1 v1.5
  /// unwrapping fails. usedFallbackKey records that the path was taken, and Finish then stops
  /// reporting padding errors.
  /// </summary>
  private bool allowFallbackKey = true;

  private bool usedFallbackKey = false;
  private bool requireOaep = false;
  /// <summary>
  /// Bit length of the unwrapped content key; it stays -1 until a key has been decrypted
  /// successfully.
  /// </summary>
  private int keySizeBits = -1;
  private ILogSink logSink;

  private ByteBuffer blockBuffer = new ByteBuffer();
  
  /// <summary>
  /// Stores the collaborators and the first certificate, then validates. A null or invalid
  /// certificate throws code 222. When neither override string is set and the certificate has no
  /// serial number, code 201 is thrown, because nothing could identify the recipient.
  /// </summary>
  internal CmsDecryptStream(IBasicEvents eventHandler, IBlockWriter writer, CertificateHandle certificate, string primaryCert, string secondaryCert) : base()
  {
    events = eventHandler;
    output = writer;


    certificates.Clear(); 
    certificates.Add(certificate);


    contentInfo = new ContentInfo(this);


    recipientCertPrimary = primaryCert;
    recipientCertSecondary = secondaryCert;
    allowFallbackKey = true;
    usedFallbackKey = false;

    // Well-known object identifiers.

    HashtableHelper.Put(oidNames, "1.2.840.113549.1.9.1", "E");
    HashtableHelper.Put(oidNames, "2.5.4.3", "CN");
    HashtableHelper.Put(oidNames, "2.5.4.6", "C");
    HashtableHelper.Put(oidNames, "2.5.4.7", "L");
    HashtableHelper.Put(oidNames, "2.5.4.8", "S");
    HashtableHelper.Put(oidNames, "2.5.4.9", "STREET");
    HashtableHelper.Put(oidNames, "2.5.4.10", "O");
    HashtableHelper.Put(oidNames, "2.5.4.11", "OU");
    HashtableHelper.Put(oidNames, "2.5.4.12", "T");
    HashtableHelper.Put(oidNames, "2.5.4.17", "PostalCode");

    if ((certificate == null)||(!certificate.IsValid())) 
    {
      throw new EngineException(ErrorCodes.ErrorCode222, "No digital id was specified.");
    }

    string certSerial = certificate.GetSerialNumber();

    if (primaryCert == null || primaryCert.Length == 0)
    {
      if (secondaryCert == null || secondaryCert.Length == 0)
      {
        if (certSerial == null || certSerial.Length == 0)
        {
          throw new EngineException(ErrorCodes.ErrorCode201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
        }
      }
    }
  }

  /// <summary>
  /// Adds another candidate; it only affects matching if called before the first Write, since the
  /// decryptor is built once.
  /// </summary>
  public void AddRecipient(CertificateHandle certificate)
  {
    certificates.Add(certificate);
  }

  public string GetContentAlgorithm()
  {
    return contentAlgorithm;
  }

  public string GetKeyEncryptionAlgorithm()
  {
    return keyEncryptionAlgorithm;
  }

  /// <summary>
  /// Also clears usedFallbackKey, so IsUsingFallbackKey reports only on decryptions started after
  /// this call.
  /// </summary>
  public void SetAllowFallbackKey(bool value)
  {
    allowFallbackKey = value;
    usedFallbackKey = false;
  }

  public bool IsUsingFallbackKey()
  {
    return usedFallbackKey; 
  }

  public void SetRequireOaep(bool value)
  {
    requireOaep = value;
  }

  public void SetLogSink(ILogSink sink){
    logSink = sink;
  }

  public int GetKeySizeBits()
  {
    return keySizeBits;
  }

  /// <summary>
  /// Returns how many bytes of the combined leftover-plus-chunk buffer the parser consumed, not how
  /// many input bytes were accepted. For example, with 10 leftover bytes and 100 decoded bytes the
  /// combined buffer is 110; if Parse consumes 96, then 14 bytes are kept and 96 is returned. A
  /// return of 0 can also mean the bytes were only buffered by the PEM reader or the detection
  /// buffer.
  /// </summary>
  public int TransformInput(byte[] data, int offset, int count)
  {

    if (pemReader.ProcessChunk(data, offset, count))
    {
      data = pemReader.GetOutputBuffer();
      offset = pemReader.GetOutputOffset();
      count = pemReader.GetOutputLength();

      // The PEM reader has taken the chunk but has nothing ready to output yet.
      if (count == 0) return 0;

      if (pemReader.HasEndMarker()) LogMessage(logSink, 1, "INFO", "Input message PEM encoded");
      // test for base64
      if (base64Decoder == null && pemReader.HasEndMarker())
      {
        // A PEM end marker shows the body is Base64, so the 512-byte sniffing step is skipped.
        firstPass = false;
        base64Decoder = new Base64Decoder();
      }
    }
    if (firstPass) {
      if (detectionBuffer != null) {
        detectionBuffer.AppendRange(data, offset, offset + count);
        // Keeps collecting until 512 bytes are available. Finish flushes a shorter message by
        // setting detectionBuffer to null first, which skips this branch.
        if (detectionBuffer.Length() < DetectionBufferSize) {
          return 0;
        }
        data = detectionBuffer.GetBytes();
        offset = 0;
        count = data.Length;
        detectionBuffer = null;
      }
      
      // Sniffs the first bytes. Text is treated as Base64, and anything else is passed on as
      // binary DER.
      if (SmimeDecoder.LooksLikeText(data, offset, count)) {
        LogMessage(logSink, 1, "INFO", "Input message Base64 encoded");
        base64Decoder = new Base64Decoder();
      }
      firstPass = false;
    }

    // base64 decode if needed
    if (base64Decoder != null) {
      data = base64Decoder.Decode(data, offset, count);
      offset = 0;
      count = data.Length;
    }

    // Parsing needs one contiguous buffer, so the unconsumed tail of the last call is glued in
    // front of the new data.
    byte[] combined = new byte[leftover.Length + count];
    Core.ArrayCopyHelper.Copy(leftover, 0, combined, 0, leftover.Length);
    Core.ArrayCopyHelper.Copy(data, offset, combined, leftover.Length, count);

    int consumed = contentInfo.Parse(combined, 0);

    leftover = new byte[combined.Length - consumed];
    Core.ArrayCopyHelper.Copy(combined, consumed, leftover, 0, combined.Length - consumed);

    return consumed;

  }

  /// <summary>
  /// The decryptor is built lazily, because InitializeDecryptor reads the recipient data from
  /// contentInfo, which is parsed by the time content arrives. Example: with 65000 bytes buffered
  /// and a 1000-byte write, 66000 ≥ 65536, so all 66000 bytes go to DecryptBlocks and the buffer is
  /// emptied. A 500-byte write would only be appended.
  /// </summary>
  public void Write(byte[] data, int offset, int count)
  {
    if (decryptor == null)
    {
      InitializeDecryptor();
    }
    if (inputLength + count >= inputBuffer.Length)
    {
      byte[] combined = new byte[inputLength + count];
      Core.ArrayCopyHelper.Copy(inputBuffer, 0, combined, 0, inputLength);
      Core.ArrayCopyHelper.Copy(data, offset, combined, inputLength, count);
      DecryptBlocks(combined, 0, combined.Length);
      inputLength = 0;
    } else {
      Core.ArrayCopyHelper.Copy(data, offset, inputBuffer, inputLength, count);
      inputLength += count;
    }
  }

  // checks whether a parsed issuer DN matches the certificate issuer DN
   private static bool IssuerMatches(string issuer, RawEncodedValue recipientId)
  {

    // Both sides are decoded and normalized before the comparison, so DNs that differ only in
    // encoding or formatting can still match.
    string recipientIssuer = KeyIdentifierHelper.NormalizeDn(KeyIdentifierHelper.DecodeDn(recipientId.RawName.RawBytes));
    string certIssuer = KeyIdentifierHelper.NormalizeDn(issuer);
    return recipientIssuer.Equals(certIssuer);
  }

  /// <summary>
  /// Chooses the RecipientInfo and content key and creates the decryptor; every failure is rethrown
  /// as a DbOperationException with code 192 that carries the inner message and code.
  /// Identification comes from an override certificate if one is set, otherwise from the
  /// certificate list. The content OID must be one of seven accepted values, and it decides the IV
  /// format and the cipher.
  /// </summary>
  private void InitializeDecryptor()
  {
    LogMessage(logSink, 1, "DECRYPT", "Initializing decryptor");

    string issuer = "";
    byte[] serial = null;
    byte[] subjectKeyId = null;

    try
    {
      EncryptedKeyBundle bundle;
      Asn1Element ivParameters;
      PrivateKeyInfo recipient;
      int certIndex;
      string unmatched;
      byte[] encryptedKey;
      CertificateHandle certificate;
      byte[] secretKey;
      bool useOaep;
      object privateKey;
      byte[] iv;
      byte[] oaepLabel;
      string oaepHash, mgfHash;
      SymmetricAlgorithm cipher;

      //override decryption cert issuer, serial and subject key id
      if (recipientCertPrimary != null && recipientCertPrimary.Length > 0)
      {
        // The first argument selects how the override string is interpreted; the primary override
        // uses 7 and the secondary 6.
        CertificateHandle overrideCert = new CertificateHandle(7, recipientCertPrimary, "", "*");
        issuer = overrideCert.GetIssuer();
        serial = StringUtil.HexToBytes(overrideCert.GetSerialNumber());
        subjectKeyId = overrideCert.GetSubjectKeyId();
      }
      else if (recipientCertSecondary != null && recipientCertSecondary.Length > 0)
      {
         CertificateHandle overrideCert = new CertificateHandle(6, recipientCertSecondary, "", "*");
         issuer = overrideCert.GetIssuer();
         serial = StringUtil.HexToBytes(overrideCert.GetSerialNumber());
         subjectKeyId = overrideCert.GetSubjectKeyId();
      } else {
        bool noSerial = true;
        bool noKeyId = true;
        // noSerial stays true only while every certificate lacks a serial, and noKeyId only while
        // every one lacks a key identifier. The error is raised when no certificate has either.
        for (int i = 0; i < certificates.Size(); i++) {
          CertificateHandle candidate = (CertificateHandle)certificates.Get(i);
          if (noSerial) {
            noSerial = StringUtil.IsNullOrEmpty(candidate.GetSerialNumber());
          }
          if (noKeyId) {
            noKeyId = (candidate.GetSubjectKeyId() == null || candidate.GetSubjectKeyId().Length == 0);
          }
        }
        if (noSerial & noKeyId) {
          throw new EngineException(ErrorCodes.ErrorCode201, "No recipient info could be matched with this " +
            "certificate.  Please select another certificate or set the RecipientCert " +
            "configuration.");
        }

      }

         if (!(contentInfo.Content.InnerValue is EncryptedKeyBundle))
         {
            throw new EngineException(ErrorCodes.ErrorCode193, "Data is not encrypted data!");
         }

          bundle = (EncryptedKeyBundle)contentInfo.Content.InnerValue;
          LogRecipients(logSink, bundle, "DECRYPT");
          
         // The inner content type must equal this single OID; any other value is rejected before
         // algorithm checks.
         if (!bundle.PbeParameterSet.PbeAlgorithm.Id.Equals("1.2.840.113549.1.7.1"))
         {
            throw new EngineException(ErrorCodes.ErrorCode193, "Unrecognized encrypted content type.");
         }

         // Get algorithm type
         contentAlgorithm = bundle.PbeParameterSet.KeyDerivation.Algorithm.Id;
         if (!contentAlgorithm.Equals("1.2.840.113549.3.7") &&
           !contentAlgorithm.Equals("1.2.840.113549.3.2") &&
           !contentAlgorithm.Equals("1.2.840.113549.3.4") &&
           !contentAlgorithm.Equals("1.3.14.3.2.7") &&
           !contentAlgorithm.Equals("2.16.840.1.101.3.4.1.2") &&
           !contentAlgorithm.Equals("2.16.840.1.101.3.4.1.22") &&
           !contentAlgorithm.Equals("2.16.840.1.101.3.4.1.42"))
         {
            throw new EngineException(ErrorCodes.ErrorCode194, "Unrecognized encryption algorithm.");
         }

       // Get IV 
       ivParameters = bundle.PbeParameterSet.KeyDerivation.Parameters;
       iv = null;
       
       // For the 3DES, DES and AES OIDs the parameter is the IV itself. For the RC2 OID it is a
       // structure holding the IV. For the RC4 OID iv stays null, and no IV length check applies.
       if(contentAlgorithm.Equals("1.2.840.113549.3.7") ||
            contentAlgorithm.Equals("1.3.14.3.2.7") ||
            contentAlgorithm.StartsWith("2.16.840.1.101.3.4.1", System.StringComparison.Ordinal))
       {
          //IV is an octet string.
          iv = ivParameters.Content;
       }
       else if (contentAlgorithm.Equals("1.2.840.113549.3.2"))
       {
          // The RC2 parameter is a structure that holds the IV.
          byte[] encodedParameters = ivParameters.GetEncoded();
          Rc2CbcParameters rc2Parameters = new Rc2CbcParameters();

          rc2Parameters.Decode(encodedParameters);
          iv = rc2Parameters.InitializationVector.Content;
           
          rc2Parameters.GetKeySize();

       }

       //IV must be of block length for CBC mode.
       if (contentAlgorithm.StartsWith("2.16.840.1.101.3.4.1", System.StringComparison.Ordinal) && iv.Length != 16)
       {
         throw new EngineException(ErrorCodes.ErrorCode192, "Length of initialization vector must be 16."); 
       }

       if (!contentAlgorithm.Equals("1.2.840.113549.3.4") &&
           !contentAlgorithm.StartsWith("2.16.840.1.101.3.4.1", System.StringComparison.Ordinal) &&
           iv.Length != 8)
       {
          throw new EngineException(ErrorCodes.ErrorCode192, "Length of initialization vector must be 8."); 

       }

         // Look through all RecipientInfo objects
         //to find a match

       if (bundle.PrivateKeys.GetChildCount() == 0)
       {
          throw new EngineException(ErrorCodes.ErrorCode192, "No RecipientInfos specified!");
       }

       recipient = null;
       int matchedIndex = -1;
       certIndex = -1;
       unmatched = "";
       // Each RecipientInfo is tried in order. A match is made by the override or previously found
       // serial (with an issuer check), then by subject key identifier, then by searching the
       // certificate list. The first entry that matches by serial and issuer, by key identifier or
       // by certificate search ends the loop.
       for (int j = 0; j < bundle.PrivateKeys.GetChildCount(); j++)
       {
          //Get our RecipientInfo out of the Set of recipientInfos
          //to see if this messages should be decrypted using the 
          //current certificate
          PrivateKeyInfo candidate = (PrivateKeyInfo)bundle.PrivateKeys.GetChild(j);
          byte[] rawSerial = candidate.RawPrivateKeyValue.RawValue.Content;
          byte[] keyId = candidate.ContextPrivateKeyValue.Content;
          byte[] serialBytes = new BigDecimalText(1, rawSerial).ToByteArray();
          string serialHex = StringUtil.ToHex(serialBytes).ToUpper(CultureInfo.InvariantCulture);
          string issuerText = KeyIdentifierHelper.DecodeDn(candidate.RawPrivateKeyValue.RawName.RawBytes);
          // One-element array used as an out slot, so that FindRecipientCertificate can return the
          // issuer string of the certificate it matched.
          string[] matchedIssuer = new string[]{""};
          bool serialMatched = false;
          bool issuerMatched = false;
          bool keyIdMatched = false;
          bool certificateMatched = false;


          // Get issuer, serial and issuer key id from the message data
          // and compare them to the certificate.
          if (serial != null && KeyIdentifierHelper.SerialEquals(serialBytes, serial) )
          {
             serialMatched = true;
             issuerMatched = IssuerMatches(issuer, ((PrivateKeyInfo)bundle.PrivateKeys.GetChild(j)).RawPrivateKeyValue);
             matchedIndex = j;
             certIndex = certificates.Size() - 1;
             if (issuerMatched) {
               matchedIssuer[0] = issuer;
             }
          }
          else if (subjectKeyId != null && subjectKeyId.Length != 0 && BytesEqual(keyId, subjectKeyId) ) 
          {
             keyIdMatched = true;
             matchedIndex = j;
             certIndex = certificates.Size() - 1;
          }
          else
          {
             // see if we can find the recipient info in the RecipientInfos.
              certIndex = FindRecipientCertificate(((PrivateKeyInfo)bundle.PrivateKeys.GetChild(j)).RawPrivateKeyValue, keyId, certificates, matchedIssuer);
             if (certIndex >= 0)
             {
                certificateMatched = true;
                matchedIndex = j;
                issuer = ((CertificateHandle)certificates.Get(certIndex)).GetIssuer();
                // Once a certificate from the list matches, its issuer and serial become the
                // values that later entries and the log lines use.
                serial = StringUtil.HexToBytes(((CertificateHandle)certificates.Get(certIndex)).GetSerialNumber());
             }
          }

           if (events != null)
           {
               //if the issuer/serial# were modified using alternative parsing
               //strategies, use the pre-generated issuer and serial#
               //then we can accurately search previously used certificates.
               events.OnHeaderAdded(matchedIssuer[0].Length>0 ? matchedIssuer[0] : issuerText, serialHex, 
                   StringUtil.ToHex(keyId).ToUpper(CultureInfo.InvariantCulture), contentAlgorithm);

           }  
          
          if (!certificateMatched && !serialMatched && !keyIdMatched)
          {
             // we didn't match at all.  lets try again.
             certIndex = FindRecipientCertificate(((PrivateKeyInfo)bundle.PrivateKeys.GetChild(j)).RawPrivateKeyValue, keyId, certificates, matchedIssuer);
             if (certIndex >= 0)
             {
                 certificateMatched = true;
                matchedIndex = j;
                issuer = ((CertificateHandle)certificates.Get(certIndex)).GetIssuer();
                serial = StringUtil.HexToBytes(((CertificateHandle)certificates.Get(certIndex)).GetSerialNumber());

             }
          }

          // When no issuer has been confirmed yet, the message issuer is compared with the current
          // issuer value. A serial match needs this check to be accepted.
          if (StringUtil.IsNullOrEmpty(matchedIssuer[0]) )
          {
             //the issuer is serialized in a funny way. check to see its the same
             //if it is, pass over the correct value.
             issuerMatched = IssuerMatches(issuer, ((PrivateKeyInfo)bundle.PrivateKeys.GetChild(j)).RawPrivateKeyValue);
             if (issuerMatched) {
               matchedIssuer[0] = issuer;
             }
          }


          if ((serialMatched && issuerMatched) || keyIdMatched || certificateMatched)
          {
             // found
             recipient = (PrivateKeyInfo)bundle.PrivateKeys.GetChild(j);
             break;
          }
          else
          {
             // not found
             unmatched = unmatched + "\r\nRecipient SerialNumber: " + serialHex + ";  ";
             //if both issuer parsing algorithms we tried did not work
             //just give the raw data for those to search for.
             unmatched = unmatched + "Recipient Issuer: " + (matchedIssuer[0].Length > 0 ? matchedIssuer[0] : issuerText);
          }
       }

       //if we couldnt find the proper recipient info, but found a similar one,
       //we'll go with it.
       if (recipient == null && matchedIndex != -1)
       {
         recipient = (PrivateKeyInfo)bundle.PrivateKeys.GetChild(matchedIndex);
         // a later entry's failed search may have reset certIndex to -1
         certIndex = certificates.Size() - 1;

       }
       
       if (recipient == null)
       {
            String sMsg = "This certificate cannot be used to decrypt this message. " +
               "The message can be decrypted with one of the following certificates:" + unmatched;

            // The full list of acceptable recipients goes only to the error event; the exception
            // carries a shorter message.
            if (events != null)
            {
                events.ReportError(ErrorCodes.ErrorCode201, sMsg);
            }

            throw new EngineException(ErrorCodes.ErrorCode201, "This certificate cannot be used to decrypt " +
               "this message. Check the error event for more detailed information.");
         }

       LogMessage(logSink, 1, "DECRYPT", "RecipientInfo " + matchedIndex + " Matched");
       LogMessage(logSink, 1, "DECRYPT", "Matched Issuer      : " + (KeyIdentifierHelper.NormalizeDn(issuer)));
       LogMessage(logSink, 1, "DECRYPT", "Matched SerialNumber: " + StringUtil.ToHex(serial));
       LogMessage(logSink, 1, "DECRYPT", "Encryption algorithm: " + contentAlgorithm + " (" + KeyIdentifierHelper.GetOidName(contentAlgorithm) + ")");
       LogMessage(logSink, 3, "DECRYPT", "EncryptedKey        : (" + recipient.PrivateKeyData.Content.Length + " bytes) " + StringUtil.ToHex(recipient.PrivateKeyData.Content));
       // 
       encryptedKey = recipient.PrivateKeyData.Content;
       certificate = (CertificateHandle)certificates.Get(certIndex);
       secretKey = null;

       keyEncryptionAlgorithm = AlgorithmOids.GetRsaesPaddingName(recipient.PrivateKeyAlgorithm.Algorithm.Id);
       // Only two key-encryption OIDs are accepted: one selects PKCS#1 v1.5 unwrapping and the
       // other OAEP; anything else throws code 194.
       if (recipient.PrivateKeyAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.1"))
       {
          useOaep = false;
       }
       else
       {
         if (recipient.PrivateKeyAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.7"))
         {
            useOaep = true;
         }
         else
         {
            throw new EngineException(ErrorCodes.ErrorCode194, "Unrecognized secret key encryption algorithm (OID: " +
               recipient.PrivateKeyAlgorithm.Algorithm.Id + "). Please use RSA.");
         }
       }
       

       //Get the secret key decryption key and decrypted secret key
        privateKey = null;
       // Certificates of store type 3 get their private key through a store lookup; all others get
       // it directly from the certificate.
       if (certificate.GetStoreType() == 3) {
         privateKey = KeyIdentifierHelper.GetPrivateKeyFromStore(certificate);
       }
       else {
         privateKey = KeyIdentifierHelper.GetPrivateKey(certificate);
       }
       
       // 
       oaepLabel = null;
       oaepHash = null;
       mgfHash = null;

       // Optional OAEP parameters fill in the digest names and label; each part that is absent
       // leaves its value null for CipherFactory.DecryptKey.
       if (useOaep)
       {
          RsaOaepParameters oaepParameters = (RsaOaepParameters)recipient.PrivateKeyAlgorithm.Parameters;
          
          // check for null.
          if (oaepParameters != null) {
             
            if (oaepParameters.HashAlgorithm != null) {
              oaepHash = AlgorithmOids.GetDigestName(oaepParameters.HashAlgorithm.Algorithm.Id);
            }

            if (oaepParameters.MaskGenAlgorithm != null) {
              mgfHash = AlgorithmOids.GetDigestName(oaepParameters.MaskGenAlgorithm.HashAlgorithm.Algorithm.Id);
            }

            if (oaepParameters.PSourceAlgorithm != null && oaepParameters.PSourceAlgorithm.Parameters != null && oaepParameters.PSourceAlgorithm.Parameters.Content != null && oaepParameters.PSourceAlgorithm.Parameters.Content.Length != 0) {
              oaepLabel = oaepParameters.PSourceAlgorithm.Parameters.Content;
            }
          
          }
       }
       // SetRequireOaep(true) rejects PKCS#1 v1.5-wrapped keys before any decryption is tried.
       if (!useOaep && requireOaep)
       {
          throw new EngineException(ErrorCodes.ErrorCode192, "S/MIME message was not encrypted with RSAES-OAEP.");
       }

       
       try
       {
            secretKey = CipherFactory.DecryptKey(privateKey, encryptedKey, useOaep, oaepLabel, oaepHash, mgfHash);
            keySizeBits = secretKey.Length * 8;
            LogMessage(logSink, 3, "DECRYPT", "Decrypted secret key: (" + secretKey.Length + " bytes)");
       }
       catch (Exception e2)
       {
          // For PKCS#1 v1.5 with fallback allowed, a failed unwrap is replaced by a random key
          // sized for the content cipher. For example, a 128-bit cipher gets 16 random bytes.
          // Processing then continues rather than failing at this point. If the cipher size is
          // unknown (negative), the original error is rethrown.
          if (!useOaep && allowFallbackKey)
          {
             int keySize = AlgorithmOids.GetCipherKeySize(contentAlgorithm);
             if (keySize < 0)
             {
                 throw e2;
             }
             secretKey = new byte[keySize / 8];
             CipherFactory.FillRandom(secretKey);
             usedFallbackKey = true;

          }
          else
          {
             throw e2;
          }
       }

       cipher = null;
       if (contentAlgorithm.Equals("1.2.840.113549.3.7"))
       {
            cipher = CipherFactory.Create("3des");
       }
       else if (contentAlgorithm.Equals("1.2.840.113549.3.2"))
       {
            cipher = CipherFactory.Create("rc2");
       }
       else if (contentAlgorithm.Equals("1.3.14.3.2.7"))
       {
            cipher = CipherFactory.Create("des");
       }
       else if (contentAlgorithm.Equals("1.2.840.113549.3.4"))
       {
            cipher = CipherFactory.Create("rc4");
       }
       else if (contentAlgorithm.StartsWith("2.16.840.1.101.3.4.1", System.StringComparison.Ordinal))
       {
            cipher = CipherFactory.Create("aes");
       }


       // PKCS7 padding is set because the final block is passed through TransformFinalBlock, which
       // strips the padding.
       CipherFactory.SetPadding(cipher, PaddingMode.PKCS7);

       decryptor = cipher.CreateDecryptor(secretKey, iv);


       // Sized to one cipher block, which is the most DecryptBlocks ever holds back.
       pendingBlock = new byte[decryptor.InputBlockSize];

    }
   catch (Exception e1)
     {
      string s = "Unable to decrypt message: " + EngineException.GetMessage(e1); 
     if (e1 is EngineException)
       { 
          s +=  " (Code " + ((EngineException)e1).GetCode() + ")";
       }

       throw new DbOperationException(e1, ErrorCodes.ErrorCode192, s);
   }


  }
  /// <summary>
  /// Returns the index of the first candidate whose serial matches with a confirmed issuer, or
  /// whose subject key identifier equals keyId, or -1. An odd-length hex serial gets a leading zero
  /// so that it converts to whole bytes, for example "ABC" becomes "0ABC". On a serial match the
  /// candidate's issuer is written to matchedIssuer[0].
  /// </summary>
  private int FindRecipientCertificate(RawEncodedValue recipientId, byte[] keyId, Core.ObjectList candidates, string[] matchedIssuer)
   {
    int found = -1;
      
      if (candidates == null || candidates.Size() == 0)
      {
         return -1;
      }
      byte[] recipientSerial = new BigDecimalText(1, recipientId.RawValue.Content).ToByteArray();
      for (int i = 0; i < candidates.Size(); i++)
      {
        CertificateHandle candidate = (CertificateHandle)candidates.Get(i);
        string serialText = candidate.GetSerialNumber();
        serialText = serialText.Length % 2 == 1 ? "0" + serialText : serialText;
        if (!StringUtil.IsNullOrEmpty(serialText)) {
          byte[] serialBytes = StringUtil.HexToBytes(serialText);

          if (KeyIdentifierHelper.SerialEquals(recipientSerial, serialBytes))
          {
             // Serial# matches; verify the issuer as well.
             if (IssuerMatches(candidate.GetIssuer(), recipientId)) {
              found = i;
              matchedIssuer[0] = candidate.GetIssuer();
             break;
             }
          }
       }
        // Tried even after a serial match whose issuer failed, so the same certificate can still
        // match by key identifier.
        byte[] candidateKeyId = candidate.GetSubjectKeyId();
        if (candidateKeyId != null && candidateKeyId.Length != 0 && BytesEqual(keyId, candidateKeyId))
        {
          found = i;
          break; // break for loop
        }
    }
    return found;
  }

  /// <summary>
  /// Writes a per-recipient dump at level 2 or higher. Each entry shows either its key identifier
  /// or its issuer and serial, whichever the message uses. The encrypted key bytes appear only at
  /// level 3, because LogMessage filters again by level.
  /// </summary>
  public static void LogRecipients(ILogSink sink, EncryptedKeyBundle bundle, string category)
  {

     if (sink == null || sink.GetLogLevel() < 2 || !sink.IsEnabled())
     {
        return;
     }
     LogMessage(sink, 2, category, "RecipientInfo count: " + bundle.PrivateKeys.GetChildCount());

     for (int i = 0; i < bundle.PrivateKeys.GetChildCount(); i++)
     {
        PrivateKeyInfo info = (PrivateKeyInfo)bundle.PrivateKeys.GetChild(i);
        LogMessage(sink, 2, category, "-----BEGIN RecipientInfo " + i + "-----");
        LogMessage(sink, 2, category, "CMSVersion      : " + info.Version.IntValue);
        //Only one will be published in S/MIME
        if (info.ContextPrivateKeyValue.Content.Length != 0)
        {
           LogMessage(sink, 2, category, "SubjectKeyIdentifier   : " + StringUtil.ToHex(info.ContextPrivateKeyValue.Content));
        }
        else
        {
           //Issuer and Serial number
           LogMessage(sink, 2, category, "Issuer          : " + KeyIdentifierHelper.DecodeDn(info.RawPrivateKeyValue.RawName.RawBytes));
           LogMessage(sink, 2, category, "SerialNumber    : " + StringUtil.ToHex(info.RawPrivateKeyValue.RawValue.Content));
        }
        LogMessage(sink, 2, category, "KeyEncryptionAlg: " + info.PrivateKeyAlgorithm.Algorithm.Id + " (" + KeyIdentifierHelper.GetOidName(info.PrivateKeyAlgorithm.Algorithm.Id) + ")");
        LogMessage(sink, 3, category, "EncryptedKey    : (" + info.PrivateKeyData.Content.Length + " bytes) " + StringUtil.ToHex(info.PrivateKeyData.Content));
        LogMessage(sink, 2, category, "-----END RecipientInfo " + i + "-----");
     }
     LogMessage(sink, 2, category, "ContentEncryptionAlg: " + bundle.PbeParameterSet.KeyDerivation.Algorithm.Id + " (" + KeyIdentifierHelper.GetOidName(bundle.PbeParameterSet.KeyDerivation.Algorithm.Id) + ") ");
  }

  /// <summary>
  /// Flushes input in order: a completed PEM block, then detection bytes from a message shorter
  /// than 512 bytes, then buffered ciphertext. It then requires the parser to have seen the
  /// complete structure (otherwise code 447). Finally it decrypts the held-back block and writes it
  /// with the final flag.
  /// </summary>
  public void Finish()
  {
    byte[] block = pemReader.TakeCompletedBlock();
    if (block != null) {
      TransformInput(block, 0, block.Length);
    }

    if (firstPass && detectionBuffer != null && detectionBuffer.Length() > 0) {
      byte[] buffered = detectionBuffer.GetBytes();
      detectionBuffer = null;
      TransformInput(buffered, 0, buffered.Length);
    }

      if (inputLength > 0)
      {
         DecryptBlocks(inputBuffer, 0, inputLength); 
      }
      if (!contentInfo.IsComplete)
      {
         throw new DbOperationException(447, "No more data.");
      }
      byte[] result = ProcessorBase.EmptyBytes;
      try
      {
         result = decryptor.TransformFinalBlock(pendingBlock, 0, pendingLength);
      }
      catch (Exception)
      {
        // After a fallback key the final block is expected to be garbage, so a padding failure is
        // swallowed and an empty final segment is written.
        if(!usedFallbackKey) {
			    throw new DbOperationException(ErrorCodes.ErrorCode192, "Could not decode message.");
        }
      }

      output.WriteSegment(result, 0, result.Length, true);
         
  }
     
  /// <summary>
  /// Decrypts all complete blocks except the last and keeps that one in pendingBlock, even when the
  /// data is block-aligned. Example with 16-byte blocks: 40 bytes give 40 % 16 = 8, so 8 are held
  /// and 32 are decrypted; 48 bytes give 0, which becomes 16, so 16 are held and 32 are decrypted.
  /// </summary>
  private void DecryptBlocks(byte[] data, int offset, int count)
  {
    blockBuffer.Clear();
    blockBuffer.Append(pendingBlock, 0, pendingLength);
    // The third argument is offset + count, the same form used with AppendRange in TransformInput.
    blockBuffer.Append(data, offset, offset + count);
    pendingLength = blockBuffer.Length() % decryptor.InputBlockSize;
    pendingLength = (pendingLength > 0 ? pendingLength : decryptor.InputBlockSize);
    int readyLength = blockBuffer.Length() - pendingLength;
    Core.ArrayCopyHelper.Copy(blockBuffer.GetBytes(), readyLength, pendingBlock, 0, pendingLength);
    byte[] plain = new byte[readyLength];
    int written = 0;

    try
    {
      written = decryptor.TransformBlock(blockBuffer.GetBytes(), 0, readyLength, plain, 0);
    }
    catch (Exception e1)
    {
      throw new DbOperationException(ErrorCodes.ErrorCode220, "Unknown crypto error: " + EngineException.GetMessage(e1));
    }

    output.WriteSegment(plain, 0, written, false);
  }

  /// <summary>
  /// Two nulls compare equal, one null compares unequal, and otherwise the lengths and then each
  /// byte must match.
  /// </summary>
  public static bool BytesEqual(byte[] first, byte[] second)
   {
      bool equal = false;
      if (first == null && second == null)
      {
         equal = true;
      }
      else
      {
         if (first == null || second == null)
         {
            equal = false;
         }
         else
         {
            if (first.Length != second.Length)
            {
               equal = false;
            }
            else
            {
               equal = true;
               for (int i = 0; i < first.Length; i++)
               {
                  if (first[i] != second[i])
                  {
                     equal = false;
                     break;
                  }
               }
            }
         }
      }
      return equal;
   }

  /// <summary>
  /// Logs only when a sink is set, enabled, and its level is at least the message level.
  /// </summary>
  private static void LogMessage(ILogSink sink, int level, string category, string message)
  {
     if (sink != null && sink.GetLogLevel() >= level && sink.IsEnabled())
     {
        sink.Log(level, message, category);
     }
  }
}
}
