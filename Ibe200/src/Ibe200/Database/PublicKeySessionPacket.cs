/*
 * Models two kinds of key packets. One carries a session key encrypted to a recipient's public
 * key. The other carries a public key's algorithm-specific numbers, and a subclass reuses it under
 * another tag. Both keep their fields in TextBuffer members: getters call ProcessBody first,
 * setters call BeginWriting after a change, and the ParseBody and WriteBody overrides decode and
 * encode the body bytes. The session-key packet encrypts or decrypts through ElGamal, RSA or the
 * ECDH path in ProcessSessionKey. That path takes a fingerprint and a KDF-parameter buffer laid
 * out as the public-key packet parses it.
 */
using System;
using System.Text;
using System.Security.Cryptography;

#pragma warning disable RECS0135
#pragma warning disable CS1591
#pragma warning disable SYSLIB0014

namespace Ibe200.Database
{
  /// <summary>
  /// Holds the fields of an encrypted session-key packet and converts the session key between its
  /// plain form and the one or two encrypted fields of the chosen public-key algorithm.
  /// </summary>
  internal class PublicKeySessionPacket : Packet
  {
    /// <summary>
    /// Symmetric algorithm id that travels inside the encrypted data with the session key. It is
    /// not part of the written body, so parsing leaves it unchanged until DecryptSessionKey sets it
    /// from the first decrypted byte.
    /// </summary>
    private byte _symmetricAlgorithm;
    private int _version;
    /// <summary>
    /// Public-key algorithm id; it decides which fields ParseBody reads and WriteBody writes.
    /// </summary>
    private int _algorithm;
    private TextBuffer _keyId = new TextBuffer();
    /// <summary>
    /// First encrypted field: the RSA or ElGamal value, or the ephemeral public point on the ECDH
    /// path.
    /// </summary>
    private TextBuffer _firstMpi = new TextBuffer();
    /// <summary>
    /// Second encrypted field: the second ElGamal value, or on the ECDH path the wrapped key with
    /// its one-byte length kept as the first byte; emptied for RSA.
    /// </summary>
    private TextBuffer _secondMpi = new TextBuffer();
    /// <summary>
    /// Plain session key without the algorithm byte or checksum; never written to the body.
    /// </summary>
    private TextBuffer _sessionKey = new TextBuffer();

    /// <summary>
    /// Defaults give a version 3 packet with fixed tag and algorithm ids; later values come from
    /// setters or from parsing.
    /// </summary>
    public PublicKeySessionPacket()
    {
      SetTag(1);
      _version = 3;
      _algorithm = 1;
      _symmetricAlgorithm = 3;
    }

    /// <summary>
    /// Get the packet version.
    /// </summary>
    public int GetVersion()
    {
      // Each getter calls ProcessBody first; ParseBody is the override that fills these fields
      // from the body.
      ProcessBody();
      return _version;
    }

    /// <summary>
    /// Get the key-ID value.
    /// </summary>
    public byte[] GetKeyId()
    {
      ProcessBody();
      return _keyId.GetBytes();
    }

    /// <summary>
    /// Set the value of key-ID field.
    /// </summary>
    /// <param name="keyId">key-ID buffer.</param>
    /// <param name="length">the size of the key-ID.</param>
    public void SetKeyId(byte[] keyId, int length)
    {
      // BeginWriting runs only when the bytes differ, so setting the same key-ID again leaves the
      // writing state as it was.
      if (!_keyId.EqualsBytes(keyId, length))
      {
        _keyId.SetBytes(keyId, length);
        BeginWriting();
      }
    }

    /// <summary>
    /// Get the public-key algorithm.
    /// </summary>
    /// <returns>the public-key algorithm.</returns>
    public int GetAlgorithm()
    {
      ProcessBody();
      return _algorithm;
    }

    /// <summary>
    /// Set the public-key algorithm.
    /// </summary>
    /// <param name="algorithm">the public-key algorithm.</param>
    public void SetAlgorithm(int algorithm)
    {
      // Same change test as the key-ID setter: an equal id does not mark the packet for writing.
      if (_algorithm != algorithm)
      {
        _algorithm = algorithm;
        BeginWriting();
      }
    }

    /// <summary>
    /// Get the first field of public-key packet.
    /// </summary>
    public byte[] GetFirstMpi()
    {
      ProcessBody();
      return _firstMpi.GetBytes();
    }

    /// <summary>
    /// Get the size of the first field of public-key packet.
    /// </summary>
    public int GetFirstMpiLength()
    {
      ProcessBody();
      return _firstMpi.GetLength();
    }

    /// <summary>
    /// Set the first field of public-key packet.
    /// The format of the field depends on the public-key algorithm.
    /// </summary>
    /// <param name="value">field buffer.</param>
    /// <param name="length">the size of the field.</param>
    public void SetFirstMpi(byte[] value, int length)
    {
      // Unlike the key-ID setter, this always marks the packet for writing, even when the bytes
      // are the same.
      _firstMpi.SetBytes(value, length);
      BeginWriting();
    }

    /// <summary>
    /// Get the second field of public-key packet
    /// </summary>
    public byte[] GetSecondMpi()
    {
      ProcessBody();
      return _secondMpi.GetBytes();
    }

    /// <summary>
    /// Get the size of second field of public-key packet
    /// </summary>
    public int GetSecondMpiLength()
    {
      ProcessBody();
      return _secondMpi.GetLength();
    }

    /// <summary>
    /// Set the second field of public-key packet.
    /// The format of the field depends on the public-key algorithm.
    /// </summary>
    /// <param name="value">field buffer</param>
    /// <param name="length">the size of the field</param>
    public void SetSecondMpi(byte[] value, int length)
    {
      _secondMpi.SetBytes(value, length);
      BeginWriting();
    }

    /// <summary>
    /// Get the algorithm used to encrypt the session key.
    /// </summary>
    public byte GetSymmetricAlgorithm()
    {
      // Returns the stored value without ProcessBody, because the id lives in the encrypted data
      // rather than in the body.
      return _symmetricAlgorithm;
    }

    /// <summary>
    /// Set the algorithm used to encrypt the session key.
    /// </summary>
    public void SetSymmetricAlgorithm(byte algorithm)
    {
      if (_symmetricAlgorithm != algorithm)
      {
        _symmetricAlgorithm = algorithm;
        BeginWriting();
      }
    }

    /// <summary>
    /// Get the session key
    /// </summary>
    public byte[] GetSessionKey()
    {
      // Also skips ProcessBody; the key is filled only by SetSessionKey or DecryptSessionKey.
      return _sessionKey.GetBytes();
    }

    /// <summary>
    /// Get the size of the session key
    /// </summary>
    public int GetSessionKeyLength()
    {
      return _sessionKey.GetLength();
    }

    /// <summary>
    /// Set the session key
    /// </summary>
    /// <param name="key">Session key.</param>
    /// <param name="length">Session key size in bytes.</param>
    public void SetSessionKey(byte[] key, int length)
    {
      if (!_sessionKey.EqualsBytes(key, length))
      {
        _sessionKey.SetBytes(key, length);
        BeginWriting();
      }
    }

    /// <summary>
    /// Decrypt and decode the session key using specified private key.
    /// </summary>
    public void DecryptSessionKey(object key, TextBuffer fingerprint, TextBuffer kdfParameters)
    {
      // Each algorithm branch leaves the plaintext in data as one algorithm byte, the session key
      // and a two-byte checksum. The shared code after the branches splits and checks it.
      TextBuffer data = new TextBuffer();
      if (GetAlgorithm() == 16)
      {
        // FIPS mode rejects this branch before the key type is even checked.
        if (PgpHelper.GetFipsMode())
        {
          throw new EngineException(109, "ElGamal is not a FIPS compliant algorithm.");
        }
        if (!(key is ElGamalSecretKey))
        {
          throw new EngineException(508, "Mismatch key and algorithm, should not happen!");
        }
        ElGamalEngine2 elGamal = (ElGamalEngine2)CipherFactory.Create("ElGamal");
        elGamal.Init((ElGamalSecretKey)key);
        // ElGamal decryption takes both fields together as one pair.
        data.Assign(elGamal.Decrypt(new byte[][] { GetFirstMpi(), GetSecondMpi() }));
      }
      else if (PgpHelper.IsRsaAlgorithm(GetAlgorithm()))
      {
        if (!(key is RSAParameters))
        {
          throw new EngineException(508, "Mismatch key and algorithm, should not happen!");
        }
        AsymmetricCipher rsa = (AsymmetricCipher)CipherFactory.Create("RSA");
        rsa.Init((RSAParameters)key);
        // RSA uses only the first field.
        data.Assign(rsa.Decrypt(GetFirstMpi()));
      }
      else if (GetAlgorithm() == 18)
      {
        if (!(key is EcSecretKey))
        {
          throw new EngineException(508, "Mismatch key and algorithm, should not happen!");
        }
        EcSecretKey privateKey = (EcSecretKey)key;
        // The ephemeral public key is rebuilt on the private key's curve from the first field.
        // Curve25519 points carry a prefix that is removed to get the raw key; other curves are
        // read as an encoded point.
        EcSecretKey ephemeralKey = new EcSecretKey();
        ephemeralKey.CurveId = privateKey.CurveId;
        if (ephemeralKey.IsCurve25519())
        {
          ephemeralKey.RawKey = PgpHelper.StripEdDsaPrefix(GetFirstMpi());
        }
        else
        {
          ephemeralKey.SetEncodedPoint(GetFirstMpi());
        }
        // The second field still contains its one-octet length prefix here, so it is skipped.
        TextBuffer wrappedKey = new TextBuffer();
        // Example: a 41-byte second field holds one length byte and 40 wrapped bytes, so Slice(1)
        // with length 40 passes only the wrapped bytes on.
        wrappedKey.SetBytes(_secondMpi.Slice(1), GetSecondMpiLength() - 1);
        // Unwrapping passes the private key as own key and the ephemeral key as peer, the reverse
        // of EncryptSessionKey, so both sides derive the same key-encryption key.
        ProcessSessionKey(data, false, wrappedKey.GetBytes(), privateKey, ephemeralKey, fingerprint, kdfParameters);
      }
      else
      {
        throw new EngineException(508, "Unsupported asymmetric algorithm, should not happen!");
      }
      // Three bytes is the minimum: one algorithm byte and two checksum bytes around an empty key.
      if (data.GetLength() < 3)
      {
        throw new EngineException(508, "Invalid session key data, should not happen!");
      }
      // The algorithm byte is stored before the checksum test, so a failed check still leaves it
      // changed.
      _symmetricAlgorithm = data.GetBytes()[0];
      TextBuffer checksum = new TextBuffer();
      TextBuffer sessionKey = new TextBuffer();
      TextBuffer computed = new TextBuffer();
      // Example: 35 decrypted bytes give the algorithm at index 0, key bytes 1 to 32 (35 - 3 = 32
      // bytes) and checksum bytes 33 and 34.
      checksum.SetBytes(data.Slice(data.GetLength() - 2), 2);
      sessionKey.SetBytes(data.Slice(1), data.GetLength() - 3);
      // The checksum is recomputed over the key bytes alone and compared with the two stored
      // bytes; a mismatch throws before _sessionKey is touched.
      PgpHelper.AppendChecksum16(sessionKey.GetBytes(), sessionKey.GetLength(), computed);
      if (!computed.EqualsBytes(checksum.GetBytes(), checksum.GetLength()))
      {
        throw new EngineException(130, "Invalid public key session key.");
      }
      _sessionKey.CopyFrom(sessionKey);
    }

    /// <summary>
    /// Encrypt session key with specified key.
    /// </summary>
    public void EncryptSessionKey(object key, TextBuffer fingerprint, TextBuffer kdfParameters)
    {
      // Builds the same layout DecryptSessionKey checks: algorithm byte, session key, then a
      // two-byte checksum over the key bytes.
      TextBuffer data = new TextBuffer();
      data.AppendByte(GetSymmetricAlgorithm());
      data.Append(_sessionKey.GetBytes(), _sessionKey.GetLength());
      PgpHelper.AppendChecksum16(_sessionKey.GetBytes(), _sessionKey.GetLength(), data);
      if (GetAlgorithm() == 16)
      {
        if (PgpHelper.GetFipsMode())
        {
          throw new EngineException(109, "ElGamal is not a FIPS compliant algorithm.");
        }
        if (!(key is ElGamalSecretKey))
        {
          throw new EngineException(508, "Mismatch key and algorithm, should not happen!");
        }
        ElGamalEngine2 elGamal = (ElGamalEngine2)CipherFactory.Create("ElGamal");
        elGamal.Init((ElGamalSecretKey)key);
        // Encrypt returns two values that fill the two fields in order.
        byte[][] encrypted = elGamal.Encrypt(data.GetBytes());
        SetFirstMpi(encrypted[0], encrypted[0].Length);
        SetSecondMpi(encrypted[1], encrypted[1].Length);
      }
      else if (PgpHelper.IsRsaAlgorithm(GetAlgorithm()))
      {
        if (!(key is RSAParameters))
        {
          throw new EngineException(508, "Mismatch key and algorithm, should not happen!");
        }
        AsymmetricCipher rsa = (AsymmetricCipher)CipherFactory.Create("RSA");
        rsa.Init((RSAParameters)key);
        TextBuffer encrypted = new TextBuffer();
        encrypted.Assign(rsa.Encrypt(data.GetBytes()));
        SetFirstMpi(encrypted.GetBytes(), encrypted.GetLength());
        // The second field is emptied so a value left from another algorithm does not stay in the
        // packet.
        SetSecondMpi(ReferenceBase.Empty, 0);
      }
      else if (GetAlgorithm() == 18)
      {
        if (!(key is EcSecretKey))
        {
          throw new EngineException(508, "Mismatch key and algorithm, should not happen!");
        }
        EcSecretKey recipientKey = (EcSecretKey)key;
        EcdhEngine ecdh = (EcdhEngine)CipherFactory.Create("ECDH");
        EcSecretKey ephemeralKey;
        TextBuffer wrapped = new TextBuffer();
        ecdh.SetCurve(recipientKey.CurveId);
        // A fresh ephemeral key is made on the recipient's curve. When wrapping, it is the own key
        // and the recipient key is the peer.
        ephemeralKey = ecdh.GenerateKey(true);
        ProcessSessionKey(wrapped, true, data.GetBytes(), ephemeralKey, recipientKey, fingerprint, kdfParameters);
        byte[] point;
        if (ephemeralKey.IsCurve25519())
        {
          // The ephemeral public key goes into the first field, with the Curve25519 prefix added
          // that DecryptSessionKey strips.
          point = PgpHelper.AddEdDsaPrefix(ephemeralKey.RawKey);
        }
        else
        {
          point = ephemeralKey.GetEncodedPoint(false);
        }
        SetFirstMpi(point, point.Length);
        // data is reused to build the second field as one length byte followed by the wrapped
        // bytes. Example: 40 wrapped bytes give a 41-byte field starting with 40.
        data.Clear();
        WriteNumber(data, wrapped.GetLength(), 1);
        data.Append(wrapped.GetBytes(), wrapped.GetLength());
        SetSecondMpi(data.GetBytes(), data.GetLength());
      }
      else
      {
        throw new EngineException(508, "Unsupported asymmetric algorithm, should not happen!");
      }
    }

    /// <summary>
    /// Encode the packet
    /// </summary>
    protected internal override void WriteBody(TextBuffer output)
    {
      // Body order: version byte, key-ID, algorithm byte, then the algorithm's fields.
      WriteNumber(output, _version, 1);
      WriteKeyId(output, _keyId.GetBytes(), _keyId.GetLength());
      WriteNumber(output, _algorithm, 1);
      // An empty first field is rejected for every algorithm before the branch, so encryption or
      // parsing must have filled it.
      if (_firstMpi.GetLength() <= 0)
      {
        throw new EngineException(113, PgpHelper.GetErrorDescription(113));
      }
      if (PgpHelper.IsRsaAlgorithm(_algorithm))
      {
        WriteMpi(output, _firstMpi.GetBytes(), _firstMpi.GetLength());
      }
      else if (_algorithm == 16)
      {
        WriteMpi(output, _firstMpi.GetBytes(), _firstMpi.GetLength());
        WriteMpi(output, _secondMpi.GetBytes(), _secondMpi.GetLength());
      }
      else if (_algorithm == 18)
      {
        WriteMpi(output, _firstMpi.GetBytes(), _firstMpi.GetLength());
        // The ECDH second field is appended as is, since it already starts with its own length
        // byte; the other fields go out MPI-encoded.
        output.Append(_secondMpi.GetBytes(), _secondMpi.GetLength());
      }
      else
      {
        TextBuffer message = new TextBuffer();
        message.SetText("Unsupport public-key algorithms: ");
        message.AppendText(PgpHelper.GetPublicKeyAlgorithmName(_algorithm));
        throw new EngineException(109, message.GetText());
      }
    }

    /// <summary>
    /// Decode the packet
    /// </summary>
    protected internal override void ParseBody()
    {
      // Only version 3 bodies are accepted.
      _version = ReadNumber(1);
      if (_version != 3)
      {
        throw new EngineException(108, "Unsupport version of Public-Key Encrypted Session Key Packet.");
      }
      // Fields are cleared before reading so parsing again does not append to earlier values.
      _keyId.Clear();
      AppendKeyId(_keyId);
      _algorithm = ReadNumber(1);
      _firstMpi.Clear();
      _secondMpi.Clear();
      // Algorithms other than the RSA ids, 16 and 18 read no fields and throw nothing here;
      // WriteBody rejects them later.
      if (PgpHelper.IsRsaAlgorithm(_algorithm))
      {
        ReadMpiTrimmed(_firstMpi);
      }
      else if (_algorithm == 16)
      {
        ReadMpiTrimmed(_firstMpi);
        ReadMpiTrimmed(_secondMpi);
      }
      else if (_algorithm == 18)
      {
        ReadMpiTrimmed(_firstMpi);
        // The length octet is read first and kept as the first byte of the field, followed by the
        // bytes read by AppendBytes.
        int wrappedLength = ReadNumber(1);
        // Example: a length octet of 40 stores 41 bytes in _secondMpi. WriteBody appends them
        // unchanged and DecryptSessionKey reads from offset 1.
        _secondMpi.AppendChar((char)wrappedLength);
        AppendBytes(_secondMpi, wrappedLength);
      }

    }

    public override string ToString()
    {
      // The base result is not used; the lines below append to DisplayBuffer and return its text.
      base.ToString();
      DisplayBuffer.AppendText("\r\n\tVersion: ");
      DisplayBuffer.AppendNumber(GetVersion());
      DisplayBuffer.AppendText("\r\n\tKeyId: ");
      PgpHelper.AppendKeyId(GetKeyId(), 8, DisplayBuffer);
      DisplayBuffer.AppendText("\r\n\tPublic-key algorithm: ");
      DisplayBuffer.AppendText(PgpHelper.GetPublicKeyAlgorithmName(GetAlgorithm()));
      DisplayBuffer.AppendText("\r\n\tSymmetric algorithm: ");
      DisplayBuffer.AppendText(PgpHelper.GetSymmetricAlgorithmName(GetSymmetricAlgorithm()));
      // Only the RSA ids and 16 have their fields shown; any other id, 18 included, prints a
      // notice instead.
      if (PgpHelper.IsRsaAlgorithm(GetAlgorithm()))
      {
        DisplayBuffer.AppendText("\r\n\tField1: ");
        PgpHelper.AppendKeyId(GetFirstMpi(), GetFirstMpiLength(), DisplayBuffer);
      }
      else if (GetAlgorithm() == 16)
      {
        DisplayBuffer.AppendText("\r\n\tField1: ");
        PgpHelper.AppendKeyId(GetFirstMpi(), GetFirstMpiLength(), DisplayBuffer);
        DisplayBuffer.AppendText("\r\n\tField2: ");
        PgpHelper.AppendKeyId(GetSecondMpi(), GetSecondMpiLength(), DisplayBuffer);
      }
      else
      {
        DisplayBuffer.AppendText("\r\nUnsupported public-key algorithm!!!");
      }
      return DisplayBuffer.GetText();
    }

    /// <summary>
    /// Encode or decode the session key(with KDF key derive and AES key wrap/unwrap algorithm)
    /// </summary>
    public static void ProcessSessionKey(TextBuffer output, bool wrap, byte[] input, EcSecretKey ownKey, EcSecretKey peerKey, TextBuffer fingerprint, TextBuffer kdfParameters)
    {
      // Derives a key-encryption key by ECDH between ownKey and peerKey. It then AES-key-wraps the
      // padded input when wrap is true, or unwraps and strips the padding when false, and puts the
      // result in output. parameters first holds the length-prefixed curve OID for the derivation,
      // then is reused for the padded input and for an error message.
      TextBuffer parameters = new TextBuffer();
      int inputLength = input.Length;
      // Failures report code 123 when wrapping and 130 when unwrapping, apart from the padding
      // check below.
      int errorCode = wrap ? 123 : 130;
      // Indexes 2 and 3 match the public-key packet's layout of length byte, reserved byte, hash
      // id, symmetric id.
      int hashAlgorithm = kdfParameters.ByteAt(2);
      int symmetricAlgorithm = kdfParameters.ByteAt(3);
      // Only symmetric ids 7, 8, 9 and hash ids 8, 9, 10 pass; anything else throws before any
      // derivation.
      if (symmetricAlgorithm != 7 && symmetricAlgorithm != 8 && symmetricAlgorithm != 9)
      {
        throw new EngineException(errorCode, "Unsupported KDF symmetric algorithm.");
      }
      if (hashAlgorithm != 8 && hashAlgorithm != 9 && hashAlgorithm != 10)
      {
        throw new EngineException(errorCode, "Unsupported KDF Hash algorithm.");
      }
      // The OID comes from the peer key's curve; both callers pass keys on one curve.
      byte[] curveOid = PgpHelper.GetCurveOid(peerKey.CurveId);
      WritePrefixedBytes(parameters, curveOid);
      byte[] algorithmId = new byte[1] { 18 };
      // The fixed sender id, algorithm id 18, the KDF parameters and the fingerprint all feed the
      // derivation. Changing any of them changes the derived key, so data wrapped with the old
      // values no longer unwraps.
      byte[] senderId = StringUtil.ToBytes("Anonymous Sender    ");
      string hashName = PgpHelper.GetHashAlgorithmName(hashAlgorithm);
      TextBuffer kek = new TextBuffer();
      EcdhEngine ecdh = (EcdhEngine)CipherFactory.Create("ECDH");
      ecdh.Init(ownKey);
      kek.Assign(ecdh.DeriveKey(peerKey, hashName, parameters.GetBytes(), algorithmId, kdfParameters.GetBytes(), senderId, fingerprint.GetBytes()));
      // The derived key is cut to the symmetric key size divided by 8; a size of 256 gives 32
      // bytes.
      kek.SetLength(PgpHelper.GetSymmetricKeySize(symmetricAlgorithm) / 8);
      if (wrap)
      {
        // Padding always adds 1 to 8 bytes, each equal to the pad count, so the length becomes a
        // multiple of 8. Example: 35 bytes get padding 5 and become 40; 40 bytes get padding 8 and
        // become 48.
        int padding = 8 - inputLength % 8;
        parameters.SetBytes(input, inputLength);
        for (int j = 0; j < padding; j++)
        {
          parameters.AppendChar((char)padding);
        }
        input = parameters.GetBytes();
        inputLength = parameters.GetLength();
      }
      AesKeyWrap keyWrap = new AesKeyWrap();
      TextBuffer result = new TextBuffer();
      try
      {
        if (wrap == true)
        {
          result.Assign(keyWrap.Wrap(kek.GetBytes(), input, 0, inputLength));
        }
        else
        {
          result.Assign(keyWrap.Unwrap(kek.GetBytes(), input, 0, inputLength));
        }
      }
      catch (Exception)
      {
        // Any exception from the wrap or unwrap step becomes an EngineException with the
        // direction's error code.
        parameters.Clear();
        parameters.AppendFormat("Failed to %s AES cipher", new object[1] { (wrap == true) ? "wrap" : "unwrap" });
        throw new EngineException(errorCode, parameters.GetText());
      }
      int resultLength = result.GetLength();
      if (!wrap)
      {
        // The last unwrapped byte is the pad count. It is accepted only if the result is longer
        // than 8 bytes and the count is at most 16 and no larger than the result. Example: 40
        // bytes ending in 5 keep 35.
        if (resultLength <= 8 || result.ByteAt(resultLength - 1) > 16 || result.ByteAt(resultLength - 1) > resultLength)
        {
          throw new EngineException(508, "Invalid padded session key, should not happen!");
        }
        resultLength -= result.ByteAt(resultLength - 1);
      }
      // Only the first resultLength bytes are copied, which drops the padding after unwrapping.
      output.SetBytes(result.GetBytes(), resultLength);
    }
  }

  /// <summary>
  /// Public-Key Packet – Tag 6 file, for IBpktPubKey.cs
  /// defines the format of public-key packet body
  /// </summary>
  internal class PublicKeyPacket : Packet
  {
    /// <summary>
    /// Cached fingerprint; ComputeFingerprint refills it when it is empty or while the packet is
    /// being written.
    /// </summary>
    private TextBuffer _fingerprint = new TextBuffer();
    private int _version;
    private long _creationTime;
    /// <summary>
    /// Expiry in days; the body carries it only for versions 2 and 3.
    /// </summary>
    private int _expireDays;
    /// <summary>
    /// The algorithm id picks which numbers below are used: modulus and exponent for ids 1 to 3,
    /// prime, subgroup order, generator and public value for 0x11, prime, generator and public
    /// value for 0x10, and curve and point for 0x12, 0x13 and 0x16.
    /// </summary>
    protected internal byte Algorithm;
    protected internal TextBuffer Modulus = new TextBuffer();
    protected internal TextBuffer Exponent = new TextBuffer();
    protected internal TextBuffer Prime = new TextBuffer();
    protected internal TextBuffer SubgroupOrder = new TextBuffer();
    protected internal TextBuffer Generator = new TextBuffer();
    protected internal TextBuffer PublicValue = new TextBuffer();
    /// <summary>
    /// -1 means no curve; GetKeyBits uses this to choose between the curve size and the modulus or
    /// prime length.
    /// </summary>
    protected internal int CurveId;
    protected internal TextBuffer EcPoint = new TextBuffer();
    /// <summary>
    /// Holds the length byte followed by the parameter bytes, as ParseBody reads them for algorithm
    /// 0x12.
    /// </summary>
    protected internal TextBuffer KdfParameters = new TextBuffer();

    /// <summary>
    /// Defaults give a version 4 packet stamped with the current time, algorithm 1, no expiry and
    /// no curve.
    /// </summary>
    public PublicKeyPacket()
    {
      SetTag(6);
      _version = 4;
      _creationTime = PgpHelper.GetCurrentTimestamp();
      Algorithm = 1;
      _expireDays = 0;
      CurveId = -1;
    }

    public int GetVersion()
    {
      ProcessBody();
      return _version;
    }

    public void SetVersion(int version)
    {
      if (_version != version)
      {
        CheckVersion(version);
        _version = version;
        // Versions 3 and below switch the packet to the old header format; raising the version
        // later does not switch it back.
        if (_version <= 3)
        {
          SetNewFormat(false);
        }
        BeginWriting();
      }
    }

    public long GetCreationTime()
    {
      ProcessBody();
      return _creationTime;
    }

    public void SetCreationTime(long time)
    {
      if (_creationTime != time)
      {
        _creationTime = time;
        BeginWriting();
      }
    }

    public int GetExpireDays()
    {
      ProcessBody();
      return _expireDays;
    }

    public void SetExpireDays(int days)
    {
      if (_expireDays != days)
      {
        _expireDays = days;
        BeginWriting();
      }
    }

    public byte GetAlgorithm()
    {
      ProcessBody();
      return Algorithm;
    }

    public void SetAlgorithm(byte algorithm)
    {
      if (Algorithm != algorithm)
      {
        Algorithm = algorithm;
        BeginWriting();
      }
    }

    public int GetKeyBits()
    {
      ProcessBody();
      // For curves the bit count is the field size in bytes times 8. Otherwise the leading zero
      // bytes of the modulus, or of the prime when there is no modulus, are skipped. Example: 257
      // bytes with one leading zero give (257 - 1) * 8 = 2048.
      if (CurveId != -1)
      {
        return EcSecretKey.GetFieldSize(CurveId) * 8;
      }

      // Returns 0 when neither number is present.
      if (Modulus.GetLength() <= 0 && Prime.GetLength() <= 0)
      {
        return 0;
      }

      TextBuffer number = Modulus.GetLength() > 0 ? Modulus : Prime;
      int leadingZeros = 0;
      for (; number.GetBytes()[leadingZeros] == 0; leadingZeros++)
      {

      }

      return (number.GetLength() - leadingZeros) * 8;
    }

    public byte[] GetModulus()
    {
      ProcessBody();
      return Modulus.GetBytes();
    }

    public int GetModulusLength()
    {
      ProcessBody();
      return Modulus.GetLength();
    }

    public void SetModulus(byte[] value, int length)
    {
      Modulus.SetBytes(value, length);
      BeginWriting();
    }

    public byte[] GetExponent()
    {
      ProcessBody();
      return Exponent.GetBytes();
    }

    public int GetExponentLength()
    {
      ProcessBody();
      return Exponent.GetLength();
    }

    public void SetExponent(byte[] value, int length)
    {
      Exponent.SetBytes(value, length);
      BeginWriting();
    }

    public byte[] GetPrime()
    {
      ProcessBody();
      return Prime.GetBytes();
    }

    public int GetPrimeLength()
    {
      ProcessBody();
      return Prime.GetLength();
    }

    public void SetPrime(byte[] value, int length)
    {
      Prime.SetBytes(value, length);
      BeginWriting();
    }

    public byte[] GetSubgroupOrder()
    {
      ProcessBody();
      return SubgroupOrder.GetBytes();
    }

    public int GetSubgroupOrderLength()
    {
      ProcessBody();
      return SubgroupOrder.GetLength();
    }

    public void SetSubgroupOrder(byte[] value, int length)
    {
      SubgroupOrder.SetBytes(value, length);
      BeginWriting();
    }

    public byte[] GetGenerator()
    {
      ProcessBody();
      return Generator.GetBytes();
    }

    public int GetGeneratorLength()
    {
      ProcessBody();
      return Generator.GetLength();
    }

    public void SetGenerator(byte[] value, int length)
    {
      Generator.SetBytes(value, length);
      BeginWriting();
    }

    public byte[] GetPublicValue()
    {
      ProcessBody();
      return PublicValue.GetBytes();
    }

    public int GetPublicValueLength()
    {
      ProcessBody();
      return PublicValue.GetLength();
    }

    public void SetPublicValue(byte[] value, int length)
    {
      PublicValue.SetBytes(value, length);
      BeginWriting();
    }

    public int GetCurveId()
    {
      ProcessBody();
      return CurveId;
    }

    public void SetCurveId(int curveId)
    {
      // Always marks the packet for writing, even when the id is unchanged.
      CurveId = curveId;
      BeginWriting();
    }

    public byte[] GetEcPoint()
    {
      ProcessBody();
      return EcPoint.GetBytes();
    }

    public int GetEcPointLength()
    {
      ProcessBody();
      return EcPoint.GetLength();
    }

    public void SetEcPoint(byte[] value, int length)
    {
      EcPoint.SetBytes(value, length);
      BeginWriting();
    }

    public byte[] GetKdfParameters()
    {
      ProcessBody();
      return KdfParameters.GetBytes();
    }

    public int GetKdfParametersLength()
    {
      ProcessBody();
      return KdfParameters.GetLength();
    }

    /// <summary>
    /// Virtual length that ComputeFingerprint uses both for the two-byte length field and for how
    /// many encoded bytes it hashes.
    /// </summary>
    public virtual int GetBodyLength()
    {
      return GetEncodedLength();
    }

    public object GetPublicKey()
    {
      // Rebuilds a key object from the parsed fields, the inverse of SetPublicKey; an unsupported
      // version throws first.
      CheckVersion(GetVersion());

      switch (GetAlgorithm())
      {
        case 0x01:
        case 0x02:
        case 0x03:
          {
            RSAParameters ret = new RSAParameters();
            ret.Modulus = GetModulus();
            ret.Exponent = GetExponent();
            return ret;
          }
        case 0x11:
          {
            System.Security.Cryptography.DSAParameters ret = new System.Security.Cryptography.DSAParameters();
            ret.Y = GetPublicValue();
            ret.P = GetPrime();
            ret.G = GetGenerator();
            ret.Q = GetSubgroupOrder();
            return ret;
          }
        case 0x10:
          {
            ElGamalSecretKey ret = new ElGamalSecretKey();
            ret.P = GetPrime();
            ret.G = GetGenerator();
            ret.Y = GetPublicValue();
            return ret;
          }
        case 0x12:
        case 0x13:
        case 0x16:
          {
            EcSecretKey ret = new EcSecretKey();
            ret.CurveId = GetCurveId();
            // Raw-key curves keep a prefixed raw key in EcPoint, which is stripped here; other
            // curves keep an encoded point.
            if (ret.IsRawKey())
            {
              ret.RawKey = PgpHelper.StripEdDsaPrefix(GetEcPoint());
            }
            else
            {
              ret.SetEncodedPoint(GetEcPoint());
            }
            return ret;
          }
        default:
          {
            TextBuffer buf = new TextBuffer();
            buf.SetText("Unsupport public-key algorithms: ");
            buf.AppendText(PgpHelper.GetPublicKeyAlgorithmName(GetAlgorithm()));
            throw new EngineException(109, buf.GetText());
          }
      }
    }

    public virtual void SetPublicKey(object key)
    {
      // Fills the fields for the key's type and sets the matching algorithm id; the order of the
      // type tests picks the branch.
      if (key is RSAParameters)
      {
        RSAParameters param = (RSAParameters)key;

        // If the modulus is signed, discard the high order 0x00. Non PGP based parties cannot handle the sign byte correctly.
        while (param.Modulus[0] == 0)
        {
          // Each pass drops one leading zero byte, so 00 00 AB becomes AB. param is a copy of the
          // struct, so the caller's value keeps its own array.
          byte[] mod = new byte[param.Modulus.Length - 1];
          HashtableHelper.Copy(param.Modulus, 1, mod, 0, mod.Length);

          param.Modulus = mod;
        }

        SetModulus(param.Modulus, param.Modulus.Length);
        SetExponent(param.Exponent, param.Exponent.Length);
        // RSA keys always get id 1, whatever id the packet held before.
        SetAlgorithm(1);
      }
      else if (key is DSAParameters)
      {
        DSAParameters param = (DSAParameters)key;
        SetPublicValue(param.Y, param.Y.Length);
        SetPrime(param.P, param.P.Length);
        SetGenerator(param.G, param.G.Length);
        SetSubgroupOrder(param.Q, param.Q.Length);
        SetAlgorithm(17);
      }
      else if (key is ElGamalSecretKey)
      {
        ElGamalSecretKey param = (ElGamalSecretKey)key;
        SetPrime(param.P, param.P.Length);
        SetGenerator(param.G, param.G.Length);
        SetPublicValue(param.Y, param.Y.Length);
        SetAlgorithm(16);
      }
      else if (key is EcSecretKey)
      {
        EcSecretKey param = (EcSecretKey)key;
        // Ed25519 and Curve25519 keys are stored as a prefixed raw key. Their curve id is set
        // here as well.
        if (param.IsEd25519() || param.IsCurve25519())
        {
          SetCurveId(param.CurveId);
          byte[] buf = PgpHelper.AddEdDsaPrefix(param.RawKey);
          SetEcPoint(buf, buf.Length);
          // Curve25519 gets 0x12 and Ed25519 gets 0x16; all other curves get 0x13 with an encoded
          // point.
          SetAlgorithm(param.IsCurve25519() ? (byte)0x12 : (byte)0x16);
        }
        else
        {
          SetCurveId(param.CurveId);
          byte[] buf = param.GetEncodedPoint(false);
          SetEcPoint(buf, buf.Length);
          SetAlgorithm(0x13);
        }
      }
      else
      {
        TextBuffer buf = new TextBuffer();
        buf.SetText("Unsupport public-key algorithms: ");
        buf.AppendText(PgpHelper.GetPublicKeyAlgorithmName(GetAlgorithm()));
        throw new EngineException(109, buf.GetText());
      }
    }

    public void GetKeyId(TextBuffer output)
    {
      // Version 4 ids are the last 8 bytes of the fingerprint, and versions 2 and 3 use the last 8
      // bytes of the modulus. Example: a 20-byte fingerprint has its first 12 bytes removed.
      CheckVersion(GetVersion());
      TextBuffer fingerprint = new TextBuffer();
      if (GetVersion() == 4)
      {
        ComputeFingerprint(fingerprint);
        fingerprint.RemoveFirst(fingerprint.GetLength() - 8);
        output.Append(fingerprint.GetBytes(), 8);
      }
      else
      {
        ProcessBody();
        output.Append(Modulus.Slice(Modulus.GetLength() - 8), 8);
      }
    }

    public void ComputeFingerprint(TextBuffer output)
    {
      CheckVersion(GetVersion());

      // Cache the fingerprint rather than calculate it
      if (_fingerprint.GetLength() <= 0 || IsWriting())
      {
        TextBuffer buf = new TextBuffer();
        if (GetVersion() == 4)
        {
          // Write 0x99 packet tag
          buf.AppendByte((int)0x99);
          // Write the two-octet packet length
          WriteNumber(buf, GetBodyLength(), 2);
        }

        // Version 4 uses hash id 2 and older versions hash id 1.
        System.Security.Cryptography.HashAlgorithm hash = PgpHelper.CreateHashAlgorithm((GetVersion() == 4) ? 2 : 1);
        try
        {
          if (GetVersion() == 4)
          {
            // For version 4 the hashed data is 0x99, the two-byte body length, then the encoded
            // body; versions 2 and 3 hash the modulus then the exponent with no header.
            buf.Append(GetEncoded(), GetBodyLength());
          }
          else if (GetVersion() == 2 || GetVersion() == 3)
          {
            buf.Append(GetModulus(), GetModulusLength());
            buf.Append(GetExponent(), GetExponentLength());
          }

          PgpHelper.FinalizeHash(hash, buf.GetBytes(), buf.GetLength());
          _fingerprint.Clear();
          PgpHelper.AppendHashResult(hash, _fingerprint);
        }
        catch (CryptoException exp)
        {
          // Crypto failures are rethrown as EngineException.
          throw new EngineException(exp);
        }
      }

      // SetBytes replaces whatever output held with the cached value.
      output.SetBytes(_fingerprint.GetBytes(), _fingerprint.GetLength());
    }

    private void CheckVersion(int version)
    {
      // Only versions 2, 3 and 4 pass; any other version throws with its number in the message.
      if (version != 2 && version != 3 && version != 4)
      {
        TextBuffer buf = new TextBuffer();
        buf.SetText("Do not support version ");
        buf.AppendNumber(version);
        buf.AppendText(" public key or public-subkey packet");
        throw new EngineException(108, buf.GetText());
      }
    }

    /// <summary>
    /// Encode the packet
    /// </summary>
    protected internal override void WriteBody(TextBuffer output)
    {
      // Body order: version, creation time, expiry for 2 and 3, algorithm byte, then the
      // algorithm's numbers.
      CheckVersion(_version);
      WriteNumber(output, _version, 1);
      WriteTimestamp(output, _creationTime);
      // Versions 2 and 3 write the two-byte expiry field, and parsing reads it for both versions 2
      // and 3.
      if (_version == 2 || _version == 3)
      {
        WriteNumber(output, _expireDays, 2);
      }

      WriteNumber(output, Algorithm, 1);

      switch (Algorithm)
      {
        case 0x01:
        case 0x02:
        case 0x03:
          {
            WriteMpi(output, Modulus.GetBytes(), Modulus.GetLength());
            WriteMpi(output, Exponent.GetBytes(), Exponent.GetLength());
            break;
          }
        case 0x11:
          {
            WriteMpi(output, Prime.GetBytes(), Prime.GetLength());
            WriteMpi(output, SubgroupOrder.GetBytes(), SubgroupOrder.GetLength());
            WriteMpi(output, Generator.GetBytes(), Generator.GetLength());
            WriteMpi(output, PublicValue.GetBytes(), PublicValue.GetLength());
            break;
          }
        case 0x10:
          {
            WriteMpi(output, Prime.GetBytes(), Prime.GetLength());
            WriteMpi(output, Generator.GetBytes(), Generator.GetLength());
            WriteMpi(output, PublicValue.GetBytes(), PublicValue.GetLength());
            break;
          }
        case 0x12:
        case 0x13:
        case 0x16:
          {
            // EC bodies hold the length-prefixed curve OID, then the point as an MPI.
            byte[] oidBin = PgpHelper.GetCurveOid(GetCurveId());
            WritePrefixedBytes(output, oidBin);

            WriteMpi(output, EcPoint.GetBytes(), EcPoint.GetLength());

            // For 0x12 the same four-byte KDF block is written every time; the content of
            // KdfParameters is not used here.
            if (Algorithm == 0x12)
            {
              // KDF parameters of ECDH per RFC6637
              byte[] kdf = new byte[4];
              kdf[0] = 0x03;  // Number of octets
              kdf[1] = 0x01;  // Reserved octet
              kdf[2] = 0x08;  // SHA-256
              kdf[3] = 0x09;  // AES-256

              output.Append(kdf, 4);
            }
            break;
          }
        default:
          {
            // Unknown ids throw, so a packet with an unsupported algorithm cannot be encoded.
            TextBuffer buf = new TextBuffer();
            buf.AppendText("Unsupport public-key algorithms: ");
            buf.AppendText(PgpHelper.GetPublicKeyAlgorithmName(Algorithm));
            throw new EngineException(109, buf.GetText());
          }
      }
    }

    /// <summary>
    /// Decode the packet
    /// </summary>
    protected internal override void ParseBody()
    {
      _version = ReadNumber(1);
      // The version is checked right after reading, so the rest of the body is parsed only for 2,
      // 3 or 4.
      CheckVersion(_version);
      _creationTime = ReadTimestamp();
      if (_version == 2 || _version == 3)
      {
        _expireDays = ReadNumber(2);
      }

      Algorithm = (byte)ReadNumber(1);
      // Ids outside the cases read no key numbers and throw nothing. Each case clears only its own
      // fields, so other fields keep earlier values.
      switch (Algorithm)
      {
        case 0x01:
        case 0x02:
        case 0x03:
          {
            Modulus.Clear();
            Exponent.Clear();
            ReadMpiTrimmed(Modulus);
            ReadMpiTrimmed(Exponent);
            break;
          }
        case 0x11:
          {
            Prime.Clear();
            SubgroupOrder.Clear();
            Generator.Clear();
            PublicValue.Clear();
            ReadMpiTrimmed(Prime);
            ReadMpiTrimmed(SubgroupOrder);
            ReadMpiTrimmed(Generator);
            ReadMpiTrimmed(PublicValue);
            break;
          }
        case 0x10:
          {
            Prime.Clear();
            Generator.Clear();
            PublicValue.Clear();
            ReadMpiTrimmed(Prime);
            ReadMpiTrimmed(Generator);
            ReadMpiTrimmed(PublicValue);
            break;
          }
        case 0x12:
        case 0x13:
        case 0x16:
          {
            TextBuffer buf = new TextBuffer();
            EcPoint.Clear();
            // The OID comes before the point in the body, but it is turned into a curve id only
            // after both are read.
            ReadPrefixedBytes(buf);

            ReadMpiTrimmed(EcPoint);
            CurveId = PgpHelper.GetCurveIdFromOid(buf.GetBytes());

            if (Algorithm == 0x12)
            {
              // KDF parameters octet length
              int kdflen = ReadNumber(1);

              // KDF parameters
              KdfParameters.Clear();
              // Because the length octet is kept as the first byte, the total is 4 only when that
              // octet is 3; ProcessSessionKey reads this layout at indexes 2 and 3.
              KdfParameters.AppendChar((char)kdflen);
              AppendBytes(KdfParameters, kdflen);
              if (KdfParameters.GetLength() != 4)
              {
                throw new EngineException(145, "Invalid KDF parameters.");
              }
            }
            break;
          }
      }
    }

    public override string ToString()
    {
      // The base result is not used; the lines below append to DisplayBuffer and return its text.
      base.ToString();
      DisplayBuffer.AppendText("\r\n\tKeyId: ");
      TextBuffer buf = new TextBuffer();
      // Getting the key-ID and fingerprint for display may hash the body.
      GetKeyId(buf);
      PgpHelper.AppendKeyId(buf.GetBytes(), buf.GetLength(), DisplayBuffer);
      DisplayBuffer.AppendText("\r\n\tFingerPrint: ");
      buf.Clear();
      ComputeFingerprint(buf);
      PgpHelper.AppendKeyId(buf.GetBytes(), buf.GetLength(), DisplayBuffer);
      DisplayBuffer.AppendText("\r\n\tVersion: ");
      DisplayBuffer.AppendNumber(GetVersion());
      DisplayBuffer.AppendText("\r\n\tCreated Time: ");
      PgpHelper.AppendFormattedTime(GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", DisplayBuffer);
      // Expiry is shown only for versions 2 and 3, the ones whose body carries it.
      if (GetVersion() == 2 || GetVersion() == 3)
      {
        DisplayBuffer.AppendText("\r\n\tExpire Days: ");
        DisplayBuffer.AppendNumber(GetExpireDays());
      }

      DisplayBuffer.AppendText("\r\n\tAlgorithm: ");
      DisplayBuffer.AppendText(PgpHelper.GetPublicKeyAlgorithmName(GetAlgorithm()));
      switch (GetAlgorithm())
      {
        case 0x01:
        case 0x02:
        case 0x03:
          {
            DisplayBuffer.AppendText("\r\n\tn: ");
            PgpHelper.AppendKeyId(GetModulus(), GetModulusLength(), DisplayBuffer);
            DisplayBuffer.AppendText("\r\n\te: ");
            PgpHelper.AppendKeyId(GetExponent(), GetExponentLength(), DisplayBuffer);
            break;
          }
        case 0x11:
          {
            DisplayBuffer.AppendText("\r\n\tp: ");
            PgpHelper.AppendKeyId(GetPrime(), GetPrimeLength(), DisplayBuffer);
            DisplayBuffer.AppendText("\r\n\tq: ");
            PgpHelper.AppendKeyId(GetSubgroupOrder(), GetSubgroupOrderLength(), DisplayBuffer);
            DisplayBuffer.AppendText("\r\n\tg: ");
            PgpHelper.AppendKeyId(GetGenerator(), GetGeneratorLength(), DisplayBuffer);
            DisplayBuffer.AppendText("\r\n\ty: ");
            PgpHelper.AppendKeyId(GetPublicValue(), GetPublicValueLength(), DisplayBuffer);
            break;
          }
        case 0x10:
          {
            DisplayBuffer.AppendText("\r\n\tp: ");
            PgpHelper.AppendKeyId(GetPrime(), GetPrimeLength(), DisplayBuffer);
            DisplayBuffer.AppendText("\r\n\tg: ");
            PgpHelper.AppendKeyId(GetGenerator(), GetGeneratorLength(), DisplayBuffer);
            DisplayBuffer.AppendText("\r\n\ty: ");
            PgpHelper.AppendKeyId(GetPublicValue(), GetPublicValueLength(), DisplayBuffer);
            break;
          }
        case 0x12:
        case 0x13:
        case 0x16:
          {
            DisplayBuffer.AppendText("\r\n\tCurve name: ");
            DisplayBuffer.AppendText(PgpHelper.GetCurveName(GetCurveId()));
            DisplayBuffer.AppendText("\r\n\tEC point: ");
            PgpHelper.AppendKeyId(GetEcPoint(), GetEcPointLength(), DisplayBuffer);
            break;
          }
        default:
          {
            DisplayBuffer.AppendText("\r\n\tUnsupported public-key algorithm!!!");
            break;
          }
      }

      return DisplayBuffer.GetText();
    }

  }

  /// <summary>
  /// Public-Subkey Packet-Tag 14, ibk14.cs
  /// </summary>
  internal class PublicSubkeyPacket : PublicKeyPacket
  {
    /// <summary>
    /// Same body layout, parsing and fingerprint as the public-key packet; only the tag differs.
    /// </summary>
    public PublicSubkeyPacket()
    {
      SetTag(14);
    }
  }

}
