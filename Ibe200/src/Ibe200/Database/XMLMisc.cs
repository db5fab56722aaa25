using Core;
using System;

namespace Ibe200.Database
{
#if EDI_TRANSPORT
  class TransformContext : XmlNodeTransformBase, IStreamState
  {
    public virtual void OnMessage(string message) { }

    public virtual void OnProgress(long position, int percent, int eventType, bool[] cancel){}

    protected internal bool PreserveWhitespace = false;
    public bool GetPreserveWhitespace()
    {
      return PreserveWhitespace;
    }

    public void SetPreserveWhitespace(bool value)
    {
      PreserveWhitespace = value;
    }
    protected internal bool NormalizeLineEndings;
    public bool GetNormalizeLineEndings()
    {
      return NormalizeLineEndings;
    }

    public void SetNormalizeLineEndings(bool value)
    {
      NormalizeLineEndings = value;
    }
    protected internal bool ReadFromProgressEvent = false;
    public bool GetReadFromProgressEvent()
    {
      return ReadFromProgressEvent;
    }

    public void SetReadFromProgressEvent(bool value)
    {
      ReadFromProgressEvent = value;
    }
    protected internal bool WriteToProgressEvent = false;
    public bool GetWriteToProgressEvent()
    {
      return WriteToProgressEvent;
    }

    public void SetWriteToProgressEvent(bool value)
    {
      WriteToProgressEvent = value;
    }
    protected internal bool IncludeComments = false;
    public bool GetIncludeComments()
    {
      return IncludeComments;
    }

    public void SetIncludeComments(bool value)
    {
      IncludeComments = value;
    }
    protected internal bool SecureValidation = false;
    public bool GetSecureValidation()
    {
      return SecureValidation;
    }

    public void SetSecureValidation(bool value)
    {
      SecureValidation = value;
    }

    protected internal int LogLevel;
    public int GetLogLevel()
    {
      return LogLevel;
    }

    public void SetLogLevel(int value)
    {
      LogLevel = value;
    }
    protected internal long Position = 0;
    public long GetPosition()
    {
      return Position;
    }

    public void SetPosition(long value)
    {
      Position = value;
    }
    protected internal int CurrentProgress = 0;
    public int GetCurrentProgress()
    {
      return CurrentProgress;
    }

    public void SetCurrentProgress(int value)
    {
      CurrentProgress = value;
    }
    protected internal int StartPosition = 0;
    public int GetStartPosition()
    {
      return StartPosition;
    }

    public void SetStartPosition(int value)
    {
      StartPosition = value;
    }
    protected internal int EndPosition = 0;
    public int GetEndPosition()
    {
      return EndPosition;
    }

    public void SetEndPosition(int value)
    {
      EndPosition = value;
    }
    public void LogMessage(string message, int level)
    {
      if (level <= LogLevel)
      {
        OnMessage(message);
      }
    }

    public void UpdateProgress(long position, int start, int end, int percent, int eventType, bool[] cancel)
    {
      Position = position;
      StartPosition = start;
      EndPosition = end;
      // The percent of this step is mapped into the range from start to end; e.g. start 20, end 60
      // and percent 50 give 20 + 40 * 50 / 100 = 40.
      CurrentProgress = StartPosition + ((EndPosition - StartPosition) * percent / 100);
      OnProgress(Position, CurrentProgress, eventType, cancel);
    }

    public void ReportProgress(int progress, int eventType, bool[] cancel)
    {
      CurrentProgress = progress;
      OnProgress(Position, CurrentProgress, eventType, cancel);
    }

    public void ReportPosition(long position, int eventType, bool[] cancel)
    {
      OnProgress(position, CurrentProgress, eventType, cancel);
    }

    public void SetInputFile(string file)
    {
      _C0A(file);
    }

    public string GetInputXml()
    {
      return _6fd();
    }

    public void SetInputXml(string xml)
    {
      _L0C(xml);
    }

    protected internal void LogInputSource()
    {
      try
      {
        if (_taE != null && _taE._dZe() > 0)
        {
          _V5B("Input source is a stream. There are " + _taE._dZe() + " available bytes.");
          return;
        }
      }
      catch (Exception)
      {
      }
      //just to make sure we don't crash
      if (_FK(_Kcb()) > 0)
      {
        _V5B(_ooD("Input file is: ", _Kcb()));
        return;
      }
      if (_FK(_6fd()) > 0)
      {
        _V5B("Input XML is:");
        _V5B(_6fd());
        _V5B("End of Input XML.");
      }
    }
    private void RunTransform(string input, string transformType, string transformParam, string transformExtra, TextBuffer output)
    {
      ExecuteTransform(input, transformType, transformParam, transformExtra, output);
    }
    public void ExecuteTransform(string input, string transformType, string transformParam, string transformExtra, TextBuffer output)
    {
      // Input shorter than 256 characters with no '<' is taken as a file name; anything else is
      // parsed as XML text.
      bool isFile = _FK(input) < 256 && _aRb(input, "<", 0) < 0;
      // We don't want to have to catch exceptions in a transform, because a transform can be used stand-alone. 
      // We trust the caller to provide good parameters.
      SignedInfoWriter writer = new SignedInfoWriter();
      writer._nQC(transformType, transformParam, PreserveWhitespace, NormalizeLineEndings, transformExtra);
      if (isFile)
      {
        // xml is actually a filename
        writer._NbA(input);
      }
      else
      {
        writer._1Te(input, true);
      }
      output._ogD(writer._SBd());
    }
    public override void ResetState()
    {
      base.ResetState();
      PreserveWhitespace = false;
      // After a reset line endings are normalized by default while every other flag is off, and
      // log level is 1.
      NormalizeLineEndings = true;
      ReadFromProgressEvent = false;
      WriteToProgressEvent = false;
      SecureValidation = false;
      IncludeComments = false;
      LogLevel = 1;
      Position = 0;
      CurrentProgress = 0;
      StartPosition = 0;
      EndPosition = 0;
      _T7E(this);
    }

    public virtual void OnInitialized()
    {
    }

    private void ParseTransformOptions(TextBuffer type, TextBuffer param, TextBuffer extra)
    {
      ColumnRow parts = new ColumnRow();
      type._nyB();
      param._nyB();
      // The transform options string holds up to three comma-separated parts: type, then
      // parameter, then extra; later parts are ignored.
      _CRE(_YyB._Aac(), ",", parts);
      // An empty options string fails here, before any transform runs.
      if (parts._qZ() == 0)
      {
        throw (new EngineException(_PLb, "Transform type must not be empty"));
      }
      type._ogD(parts._lID(0));
      if (parts._qZ() > 1)
      {
        param._ogD(parts._lID(1));
      }
      if (parts._qZ() > 2)
      {
        extra._ogD(parts._lID(2));
      }
    }

    public TransformContext(object owner, object syncRoot) : base(owner, syncRoot)
    {
      try
      {
        ResetState();
      }
      catch (EngineException)
      {
      }
    }

    protected internal override string ResolveOption(ConfigItem option)
    {
      // A Transform option that is set runs the transform on the given value and returns its
      // result; reading it is handled by the base.
      if (option._Kxc("Transform") && !option._ahB())
      {
        TextBuffer type = new TextBuffer();
        TextBuffer param = new TextBuffer();
        TextBuffer extra = new TextBuffer();
        ParseTransformOptions(type, param, extra);
        if (type._MYd() == 0)
        {
          throw (new EngineException(_PLb, "Transform type must not be empty"));
        }
        _ivD(type._Aac(), type);
        RunTransform(option._eb(), type._Aac(), param._Aac(), extra._Aac(), _RnE);
        return _RnE._Aac();
      }
      else
      {
        if (option._Kxc("TransformOptions"))
        {
          if (option._ahB())
          {
            return _YyB._Aac();
          }
          // Setting TransformOptions stores the string for later Transform calls and returns an
          // empty string.
          _YyB._ogD(option._eb());
          return "";
        }
        else
        {
          if (option._Kxc("LogLevel"))
          {
            if (option._ahB())
            {
              return (GetLogLevel() + "");
            }
            SetLogLevel(option._6iD());
          }
          else
          {
            if (option._Kxc("PreserveWhitespace"))
            {
              if (option._ahB())
              {
                return (GetPreserveWhitespace() + "");
              }
              SetPreserveWhitespace(option._wBB());
            }
            else
            {
              if (option._Kxc("NormalizeLineEndings"))
              {
                if (option._ahB())
                {
                  return (GetNormalizeLineEndings() + "");
                }
                SetNormalizeLineEndings(option._wBB());
              }
              else
              {
                if (option._Kxc("ReadFromProgressEvent"))
                {
                  if (option._ahB())
                  {
                    return (GetReadFromProgressEvent() + "");
                  }
                  SetReadFromProgressEvent(option._wBB());
                }
                else
                {
                  if (option._Kxc("WriteToProgressEvent"))
                  {
                    if (option._ahB())
                    {
                      return (GetWriteToProgressEvent() + "");
                    }
                    SetWriteToProgressEvent(option._wBB());
                  }
                  else
                  {
                    return base.ResolveOption(option);
                  }
                }
              }
            }
          }
        }
      }
      return "";
    }
  }
#endif

#if EDI_TRANSPORT
  class KeyInfoBuilder : SignatureAlgorithmBase
  {
    public bool HasValidCertificate;
    public TextBuffer KeyInfoId = new TextBuffer();
    public TextBuffer KeyName = new TextBuffer();
    public TextBuffer KeyValue = new TextBuffer();
    public TextBuffer X509Data = new TextBuffer();
    public TextBuffer RetrievalType = new TextBuffer();
    public TextBuffer RetrievalUri = new TextBuffer();
    public TextBuffer Transforms = new TextBuffer();
    public TextBuffer RawXml = new TextBuffer();
    public TextBuffer ExtraXml = new TextBuffer();
    public ColumnRow Certificates = new ColumnRow();

    public KeyInfoBuilder()
    {
      Reset();
    }

    public override void Reset()
    {
      KeyInfoId._nyB();
      KeyName._nyB();
      KeyValue._nyB();
      X509Data._nyB();
      RetrievalType._nyB();
      RetrievalUri._nyB();
      Transforms._nyB();
      RawXml._nyB();
      Certificates._t8A();
      HasValidCertificate = false;
    }

    public void ParseKeyInfo(TransformContext context, ElementTree tree, string xml, string rootPath, CertificateHandle certificate, bool requireKey)
    {
      _V5B("Parsing KeyInfo element:");
      _V5B(xml);
      tree._eBA(true);
      tree._tN(xml);
      string path;
      int transformCount;
      TextBuffer transformPath;
      int baseLength;
      // PGPData is rejected outright rather than silently ignored.
      if (tree._dMC(_CMA("{0}{1}", rootPath, "/KeyInfo/PGPData")))
      {
        throw (new EngineException(_PLb, "PGPData format is not supported."));
      }
      _Krc(tree, _CMA("{0}{1}", rootPath, "/KeyInfo"), "id", KeyInfoId);
      _rVb(tree, _CMA("{0}{1}", rootPath, "/KeyInfo/KeyName"), KeyName);
      _Krc(tree, _CMA("{0}{1}", rootPath, "/KeyInfo/RetrievalMethod"), "URI", RetrievalUri);
      _Krc(tree, _CMA("{0}{1}", rootPath, "/KeyInfo/RetrievalMethod"), "Type", RetrievalType);
      _R1C(tree, _CMA("{0}{1}", rootPath, "/KeyInfo/X509Data"), X509Data);
      _R1C(tree, _CMA("{0}{1}", rootPath, "/KeyInfo/KeyValue"), KeyValue);
      if (X509Data._MYd() > 0)
      {
        // X509Data is stored with its own wrapper element so it can be handed to the certificate
        // and written back unchanged.
        X509Data._ogD(_X5("<X509Data>{0}</X509Data>", X509Data._Aac()));
      }
      Certificates._t8A();
      path = _CMA("{0}{1}", rootPath, "/KeyInfo/X509Data/X509Certificate");
      if (tree._dMC(path))
      {
        // Certificates are read by 1-based index until a path is missing, so every X509Certificate
        // entry is kept in order.
        int index = 1;
        path = _97d("{0}{1}[{2}]", rootPath, "/KeyInfo/X509Data/X509Certificate", index);
        while (tree._dMC(path))
        {
          tree._2qd(path);
          Certificates._bpb(tree._qtA());
          index++;
          path = _97d("{0}{1}[{2}]", rootPath, "/KeyInfo/X509Data/X509Certificate", index);
        }
      }
      // -1 means no Transforms element, so the loop below does not run.
      transformCount = -1;
      if (tree._dMC(_CMA("{0}{1}", rootPath, "/KeyInfo/RetrievalMethod/Transforms")))
      {
        tree._2qd(_CMA("{0}{1}", rootPath, "/KeyInfo/RetrievalMethod/Transforms"));
        transformCount = tree._kHD();
      }
      transformPath = new TextBuffer();
      transformPath._ogD(_CMA("{0}{1}", rootPath, "/KeyInfo/RetrievalMethod/Transforms"));
      baseLength = transformPath._MYd();
      for (int i = 0; i < transformCount; i++)
      {
        transformPath._mgB(baseLength);
        transformPath._ENd(_mgf("/[{0}]", i + 1));
        tree._2qd(transformPath._Aac());
        string algorithm = tree._Bye("Algorithm");
        TextBuffer shortName = new TextBuffer();
        _msC(algorithm, shortName);
        if (Transforms._MYd() > 0)
        {
          Transforms._ENd(",");
        }
        Transforms._ENd(shortName._Aac());
      }
      if (certificate != null)
      {
        // If the KeyInfo doesn't have X509Data or KeyValue, that's OK (for MACs) unless we expect to decrypt which requires a public key.
        if (X509Data._MYd() > 0 || KeyValue._MYd() > 0)
        {
          TextBuffer keyData = new TextBuffer();
          if (X509Data._MYd() > 0)
          {
            keyData._ENd(X509Data._Aac());
          }
          else
          {
            keyData._ENd(KeyValue._Aac());
          }
          try
          {
            certificate._ETB(StringUtil._D3E(keyData._Aac()));
            certificate._m4E(17);
            certificate._bVE("*");
          }
          catch (Exception ex)
          {
            if (context != null)
            {
              context._NNA(_vMD, "Failed to parse certificate: " + EngineException._jNc(ex));
            }
            HasValidCertificate = false;
            return;
          }
          HasValidCertificate = true;
          return;
        }
        else
        {
          // Without a key the certificate is marked invalid only when a key is required; otherwise
          // the flag is left unchanged.
          if (requireKey)
          {
            if (context != null)
            {
              context._NNA(_vMD, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
            }
            HasValidCertificate = false;
            return;
          }
        }
      }
    }

    public void WriteKeyInfo(TextBuffer output, bool clearRaw)
    {
      // Raw XML, when present, replaces everything built from the fields below; clearRaw stops it
      // from being written again on the next call.
      if (RawXml._MYd() > 0)
      {
        // we might have had a retrieval method that returned the whole Key element soe just return it.
        output._Arc(RawXml);
        if (clearRaw)
        {
          RawXml._nyB();
        }
        return;
      }
      TextBuffer header = new TextBuffer();
      TextBuffer footer = new TextBuffer();
      TextBuffer body = new TextBuffer();
      if (KeyInfoId._MYd() > 0)
      {
        // With an Id the opening tag goes into the body, so the element is written even when no
        // other content exists.
        body._ENd(_CMA("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", _2ce, KeyInfoId._Aac()));
      }
      else
      {
        header._ENd(_X5("<KeyInfo xmlns=\"{0}\">", _2ce));
      }
      if (KeyName._MYd() > 0)
      {
        body._ENd(_X5("<KeyName>{0}</KeyName>", KeyName._Aac()));
      }
      if (KeyValue._MYd() > 0)
      {
        body._ENd(_X5("<KeyValue>{0}</KeyValue>", KeyValue._Aac()));
      }
      if (RetrievalUri._MYd() > 0 || RetrievalType._MYd() > 0 || Transforms._MYd() > 0)
      {
        body._ENd("<RetrievalMethod");
        if (RetrievalUri._MYd() > 0)
        {
          body._ENd(_X5(" URI=\"{0}\"", RetrievalUri._Aac()));
        }
        if (RetrievalType._MYd() > 0)
        {
          body._ENd(_X5(" Type=\"{0}\"", RetrievalType._Aac()));
        }
        if (Transforms._MYd() > 0)
        {
          // With transforms the element gets child nodes and an end tag; otherwise it is closed as
          // an empty element.
          body._ENd(">");
          ColumnRow transforms = new ColumnRow();
          _CRE(Transforms._Aac(), ",", transforms);
          if (transforms._qZ() > 0)
          {
            body._ENd("<Transforms>");
            for (int i = 0; i < transforms._qZ(); i++)
            {
              TextBuffer algorithm = new TextBuffer();
              _msC(transforms._lID(i), algorithm);
              body._ENd(_X5("<Transform Algorithm=\"{0}\"></Transform>", algorithm._Aac()));
            }
            body._ENd("</Transforms>");
          }
          body._ENd("</RetrievalMethod>");
        }
        else
        {
          body._ENd("/>");
        }
      }
      if (X509Data._MYd() > 0)
      {
        body._ENd(X509Data._Aac());
      }
      if (ExtraXml._MYd() > 0)
      {
        body._ENd(ExtraXml._Aac());
      }
      footer._ENd("</KeyInfo>");
      // Nothing is written when no content was built, so an empty KeyInfo element never appears.
      if (body._MYd() > 0)
      {
        output._ENd(header._Aac());
        output._ENd(body._Aac());
        output._ENd(footer._Aac());
      }
    }
  }
#endif

#if EDI_TRANSPORT
  class EncryptedType : SignatureAlgorithmBase, System.ICloneable
  {
    public bool IsKey;
    public TextBuffer Id = new TextBuffer();
    public TextBuffer DigestAlgorithm = new TextBuffer();
    public TextBuffer EncryptionAlgorithm = new TextBuffer();
    public TextBuffer Type = new TextBuffer();
    public KeyInfoBuilder KeyInfo = new KeyInfoBuilder();
    public TextBuffer CipherValue = new TextBuffer();
    public TextBuffer MimeType = new TextBuffer();
    public TextBuffer MgfAlgorithm = new TextBuffer();
    public TextBuffer OaepParams = new TextBuffer();
    public ColumnRow ReferenceList = new ColumnRow();
    public TextBuffer AdditionalData = new TextBuffer();
    public EncryptedType()
    {
      Reset();
    }

    public override void Reset()
    {
      Id._nyB();
      EncryptionAlgorithm._nyB();
      DigestAlgorithm._nyB();
      Type._nyB();
      CipherValue._nyB();
      AdditionalData._nyB();
      KeyInfo.Reset();
      MgfAlgorithm._nyB();
      OaepParams._nyB();
      ReferenceList._t8A();
      IsKey = false;
    }

    public void ParseEncryptedElement(string xml, bool isKey)
    {
      IsKey = isKey;
      TextBuffer pathFormat = new TextBuffer();
      if (isKey)
      {
        pathFormat._ogD("/EncryptedKey{0}");
      }
      else
      {
        pathFormat._ogD("/EncryptedData{0}");
      }
      ElementTree tree = new ElementTree(null, new object());
      tree._eBA(true);
      tree._tN(xml);
      _Krc(tree, _X5(pathFormat._Aac(), ""), "Id", Id);
      _Krc(tree, _X5(pathFormat._Aac(), ""), "Type", Type);
      if (!isKey)
      {
        _Krc(tree, _X5(pathFormat._Aac(), ""), "MimeType", MimeType);
      }
      _Krc(tree, _X5(pathFormat._Aac(), "/EncryptionMethod"), "Algorithm", EncryptionAlgorithm);
      if (isKey)
      {
        _Krc(tree, _X5(pathFormat._Aac(), "/EncryptionMethod/DigestMethod"), "Algorithm", DigestAlgorithm);
        _Krc(tree, _X5(pathFormat._Aac(), "/EncryptionMethod/MGF"), "Algorithm", MgfAlgorithm);
        _rVb(tree, _X5(pathFormat._Aac(), "/EncryptionMethod/OAEPparams"), OaepParams);
      }
      // Key information is read with no context or certificate, so only the text fields are filled
      // here.
      KeyInfo.ParseKeyInfo(null, tree, xml, _X5(pathFormat._Aac(), ""), null, false);
      _rVb(tree, _X5(pathFormat._Aac(), "/CipherData/CipherValue"), CipherValue);
      if (isKey)
      {
        if (tree._dMC("/EncryptedKey/ReferenceList/DataReference"))
        {
          // get the data reference
          tree._2qd("/EncryptedKey/ReferenceList");
          for (int count = tree._kHD(), i = 0; i < count; i++)
          {
            TextBuffer uri = new TextBuffer();
            _Krc(tree, _mgf("/EncryptedKey/ReferenceList/[{0}]", i + 1), "URI", uri);
            if (uri._MYd() > 0)
            {
              // A leading '#' is removed from each reference so only the Id is stored;
              // WriteEndElement adds it back.
              if (uri._diE(0) == '#')
              {
                uri._xHA(1);
              }
              ReferenceList._bpb(uri._Aac());
            }
          }
        }
      }
    }

    public void WriteStartElement(TextBuffer output)
    {
      TextBuffer elementName = new TextBuffer();
      if (IsKey)
      {
        elementName._ogD("EncryptedKey");
      }
      else
      {
        elementName._ogD("EncryptedData");
      }
      TextBuffer idAttribute = new TextBuffer();
      if (Id._MYd() > 0)
      {
        idAttribute._ogD(_X5("Id=\"{0}\" ", Id._Aac()));
      }
      TextBuffer typeAttribute = new TextBuffer();
      if (Type._MYd() > 0)
      {
        typeAttribute._ogD(_X5("Type=\"{0}\"", Type._Aac()));
      }
      output._ENd(_CMA("<{0} {1}", elementName._Aac(), idAttribute._Aac()));
      if (typeAttribute._MYd() == 0)
      {
        output._ENd(_X5("xmlns='{0}'", _QWc));
      }
      else
      {
        output._ENd(_CMA("xmlns='{0}' {1}", _QWc, typeAttribute._Aac()));
      }
      if (!IsKey && MimeType._MYd() > 0)
      {
        output._ENd(_X5(" MimeType=\"{0}\"", MimeType._Aac()));
      }
      output._ENd(" >");
      if (EncryptionAlgorithm._MYd() > 0)
      {
        if (IsKey)
        {
          TextBuffer algorithm = new TextBuffer();
          algorithm._ogD(EncryptionAlgorithm._Aac());
          // For this algorithm the URI written may be swapped for another when the digest or mask
          // function is not the default.
          if (SignatureAlgorithmBase._hmE(algorithm._Aac(), _JmC))
          {
            if ((SignatureAlgorithmBase._hmE(DigestAlgorithm._Aac(), _6ab)) || (SignatureAlgorithmBase._hmE(DigestAlgorithm._Aac(), _cye)))
            {
              algorithm._ogD(_33B);
            }
            if ((MgfAlgorithm._MYd() > 0) && (!SignatureAlgorithmBase._hmE(MgfAlgorithm._Aac(), _xND)))
            {
              algorithm._ogD(_33B);
            }
          }
          output._ENd(_X5("<EncryptionMethod Algorithm=\"{0}\">", algorithm._Aac()));
          // A digest method equal to the default is left out of the output.
          if ((DigestAlgorithm._MYd() > 0) && (!SignatureAlgorithmBase._hmE(DigestAlgorithm._Aac(), _2Md)))
          {
            output._ENd(_CMA("<ds:DigestMethod xmlns:ds=\"{0}\" Algorithm=\"{1}\"/>", _2ce, DigestAlgorithm._Aac()));
          }
          if ((MgfAlgorithm._MYd() > 0) && (!SignatureAlgorithmBase._hmE(MgfAlgorithm._Aac(), _xND)))
          {
            TextBuffer mgf = new TextBuffer();
            mgf._ogD(_CMA("<xenc11:MGF xmlns:xenc11=\"{0}\" Algorithm=\"{1}\"/>", _0oD, MgfAlgorithm._Aac()));
            output._ENd(mgf._Aac());
          }
          if (OaepParams._MYd() > 0)
          {
            output._ENd(_X5("<OAEPparams>{0}</OAEPparams>", OaepParams._Aac()));
          }
          output._ENd("</EncryptionMethod>");
        }
        else
        {
          output._ENd(_X5("<EncryptionMethod Algorithm='{0}'/>", EncryptionAlgorithm._Aac()));
        }
      }
      // Raw key XML is cleared after writing, so a second write emits the key information built
      // from the fields.
      TextBuffer keyInfo = new TextBuffer();
      KeyInfo.WriteKeyInfo(keyInfo, true);
      output._ENd(keyInfo._Aac());
      // The element is left open inside CipherValue so the caller can write the cipher text before
      // WriteEndElement.
      output._ENd("<CipherData><CipherValue>");
    }

    public void WriteEndElement(TextBuffer output)
    {
      TextBuffer elementName = new TextBuffer();
      if (IsKey)
      {
        elementName._ogD("EncryptedKey");
      }
      else
      {
        elementName._ogD("EncryptedData");
      }
      output._ENd("</CipherValue></CipherData>");
      if (IsKey && ReferenceList._qZ() > 0)
      {
        output._ENd("<ReferenceList>");
        for (int i = 0; i < ReferenceList._qZ(); i++)
        {
          output._ENd(_X5("<DataReference URI=\"#{0}\" />", ReferenceList._lID(i)));
        }
        output._ENd("</ReferenceList>");
      }
      output._ENd(_X5("</{0}>", elementName._Aac()));
    }

    public void WriteElement(TextBuffer output)
    {
      WriteStartElement(output);
      output._ENd(CipherValue._Aac());
      WriteEndElement(output);
    }

    public object Clone()
    {
      // Fields are copied one by one into fresh buffers so the copy shares no buffer with this
      // object; certificates and MimeType are not copied.
      EncryptedType copy = new EncryptedType();
      copy.Id._ogD(Id._Aac());
      copy.EncryptionAlgorithm._ogD(EncryptionAlgorithm._Aac());
      copy.DigestAlgorithm._ogD(DigestAlgorithm._Aac());
      copy.MgfAlgorithm._ogD(MgfAlgorithm._Aac());
      copy.OaepParams._ogD(OaepParams._Aac());
      copy.Type._ogD(Type._Aac());
      copy.CipherValue._ogD(CipherValue._Aac());
      for (int i = 0; i < ReferenceList._qZ(); i++)
      {
        copy.ReferenceList._bpb(ReferenceList._lID(i));
      }
      copy.AdditionalData._ogD(AdditionalData._Aac());
      copy.IsKey = IsKey;
      copy.KeyInfo.KeyInfoId._ogD(KeyInfo.KeyInfoId._Aac());
      copy.KeyInfo.KeyName._ogD(KeyInfo.KeyName._Aac());
      copy.KeyInfo.KeyValue._ogD(KeyInfo.KeyValue._Aac());
      copy.KeyInfo.X509Data._ogD(KeyInfo.X509Data._Aac());
      copy.KeyInfo.RetrievalType._ogD(KeyInfo.RetrievalType._Aac());
      copy.KeyInfo.RetrievalUri._ogD(KeyInfo.RetrievalUri._Aac());
      copy.KeyInfo.Transforms._ogD(KeyInfo.Transforms._Aac());
      copy.KeyInfo.RawXml._ogD(KeyInfo.RawXml._Aac());
      copy.KeyInfo.ExtraXml._ogD(KeyInfo.ExtraXml._Aac());
      copy.KeyInfo.HasValidCertificate = KeyInfo.HasValidCertificate;
      return copy;
    }
  }
#endif

#if EDI_TRANSPORT
  class EncryptedElementFinder : XmlNodeTransformBase
  {
    private bool _inEncryptedData = false;
    private bool _inEncryptedKey = false;
    private ColumnRow _encryptedDataList = new ColumnRow();
    private ColumnRow _encryptedKeyList = new ColumnRow();
    private TextBuffer _currentEncryptedData = new TextBuffer();
    private TextBuffer _currentEncryptedKey = new TextBuffer();
    public EncryptedElementFinder() : base(null, new object())
    {
    }

    public void FindEncryptedElements(ColumnRow encryptedData, ColumnRow encryptedKeys)
    {
      _V5B("Finding all <EncryptedData> and <EncryptedKey> elements.");
      _currentEncryptedData._nyB();
      _currentEncryptedKey._nyB();
      _encryptedDataList._t8A();
      _encryptedKeyList._t8A();
      _inEncryptedData = false;
      _inEncryptedKey = false;
      encryptedData._t8A();
      encryptedKeys._t8A();
      // Progress runs from 0 to 100 around one pass over the whole document; the lists and flags
      // are cleared first so a second call does not mix in results from an earlier run.
      _Psd(0, 0);
      _EvE();
      _Psd(100, 0);
      int i;
      int j;
      _V5B(_mgf("Found {0} <EncryptedData> elements.", _encryptedDataList._qZ()));
      for (i = 0; i < _encryptedDataList._qZ(); i++)
      {
        encryptedData._bpb(_encryptedDataList._lID(i));
        _V5B(_mgf("Encrypted Data {0}:", i));
        _V5B(_encryptedDataList._lID(i));
      }
      _V5B(_mgf("Found {0} <EncryptedKey> elements.", _encryptedKeyList._qZ()));
      for (j = 0; j < _encryptedKeyList._qZ(); j++)
      {
        encryptedKeys._bpb(_encryptedKeyList._lID(j));
        _V5B(_mgf("Encrypted Key {0}:", j));
        _V5B(_encryptedKeyList._lID(j));
      }
      _V5B("Finished finding all <EncryptedData> and <EncryptedKey> elements.");
    }

    protected internal override void ProcessElement(int eventType, string text, string prefix, string name, string namespaceUri)
    {
      NamespaceCollector collector;
      string parentName;
      bool isCipherValueText;
      // Progress follows the length of each piece of text handled, so it grows with the document
      // size.
      _jqC(StringUtil._XFA(text).Length, 0);
      if (eventType == 2)
      {
        if (_8GA(name, "EncryptedData", _QWc))
        {
          _inEncryptedData = false;
          _currentEncryptedData._ENd(text);
          _encryptedDataList._bpb(_currentEncryptedData._Aac());
          _currentEncryptedData._nyB();
          return;
        }
        if (_8GA(name, "EncryptedKey", _QWc))
        {
          _inEncryptedKey = false;
          _currentEncryptedKey._ENd(text);
          _encryptedKeyList._bpb(_currentEncryptedKey._Aac());
          _currentEncryptedKey._nyB();
          // A key nested in data is kept both as its own entry and as part of the enclosing data
          // element, so its end tag goes to both buffers.
          if (_inEncryptedData)
          {
            _currentEncryptedData._ENd(text);
          }
          return;
        }
      }
      if (eventType == 1)
      {
        bool isData = _8GA(name, "EncryptedData", _QWc);
        bool isKey = _8GA(name, "EncryptedKey", _QWc);
        if (isData)
        {
          _inEncryptedData = true;
          _currentEncryptedData._ENd(text);
        }
        if (isKey)
        {
          _inEncryptedKey = true;
          _currentEncryptedKey._ENd(text);
          // The start tag of a nested key is also written into the enclosing data so the captured
          // data element stays well formed.
          if (_inEncryptedData)
          {
            _currentEncryptedData._ENd(text);
          }
        }
        // Start tags of the two encrypted elements were already appended above, so returning here
        // keeps them from being written a second time by the general step below.
        if (isData | isKey)
        {
          return;
        }
      }
      collector = _1Kc();
      parentName =  collector == null? "": collector._kxE();
      // Text directly inside CipherValue of the data element is left out of the captured
      // EncryptedData, while all other content, including a nested EncryptedKey, is kept.
      isCipherValueText = _inEncryptedData && !_inEncryptedKey && eventType == 0 && _8GA(parentName, "CipherValue", _QWc);
      if (_inEncryptedData && !isCipherValueText)
      {
        _currentEncryptedData._ENd(text);
      }
      if (_inEncryptedKey)
      {
        _currentEncryptedKey._ENd(text);
      }
    }
  }
#endif

#if EDI_TRANSPORT
  class TransformBase : TransformContext, IFileBaseSink
  {
    public TransformBase(object owner, object syncRoot) : base(owner, syncRoot)
    {
    }

    public virtual void HandleEvent(string name, int code, string text)
    {
    }
    public virtual void HandleText(string text)
    {
    }

    public virtual string GetAlgorithmName()
    {
      return _4Ad;
    }

    public virtual void SetUseLegacyMode(bool value)
    {
    }

    public virtual bool IsLegacyMode()
    {
      return false;
    }

    public virtual void SetKeyName(string keyName)
    {
    }

    public virtual string GetKeyName()
    {
      return "";
    }

    public virtual void SetLabel(string label)
    {
    }

    public virtual string GetLabel()
    {
      return "";
    }
  }
#endif

  class SymmetricAlgorithmBase : SignatureAlgorithmBase
  {
    protected internal TextBuffer AlgorithmUri = new TextBuffer();
    public SymmetricAlgorithmBase(object owner, object syncRoot) : base(owner, syncRoot)
    {
    }

    protected internal bool IsAesAlgorithm()
    {
      return SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes128CbcUri) || SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes192CbcUri) || SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes256CbcUri) || IsGcmAlgorithm();
    }
    protected internal bool IsGcmAlgorithm()
    {
      return SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes128GcmUri) || SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes192GcmUri) || SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes256GcmUri);
    }
  }

  class SymmetricDecryptor : SymmetricAlgorithmBase
  {
    private const int StateReadingIv = 0;
    private const int StateDecrypting = 1;
    private XmlNodeTransformBase _sink;
    private SymmetricSessionKeyPacket _sessionKeyPacket;
    private ReservedPacket _aesCipher;
    private FixedModeStream _defaultCipher;
    private int _ivLength;
    private int _state;
    private ByteBuffer2 _inputBuffer = new ByteBuffer2();
    private ByteBuffer2 _ivBuffer = new ByteBuffer2();
    private TextBuffer _decryptLog = new TextBuffer();
    private ByteBuffer _output = new ByteBuffer();
    public SymmetricDecryptor() : base(null, new object())
    {
    }

    public void Initialize(XmlNodeTransformBase sink, ByteBuffer2 key, string algorithm)
    {
      int keySize;
      _sink = sink;
      _output.Clear();
      if (sink != null)
      {
        SetStreamState(sink.GetStreamState());
      }
      AlgorithmUri.SetValue(algorithm);
      _ivBuffer.Clear();
      _decryptLog.Clear();
      LogDetail("Starting to decrypt data.");
      LogDetail(Format("Algorithm: {0}.", algorithm));
      // Every new decryption starts by reading the IV, so the state is reset together with the IV
      // buffer and log.
      _state = 0;
      if (IsAesAlgorithm())
      {
        _aesCipher = new ReservedPacket(null, new object());
        // Key size defaults to 128 bits and is raised when the algorithm URI matches one of the
        // larger AES variants; the second check wins if both match.
        keySize = 128;
        if (EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes192CbcUri))
        {
          keySize = 192;
        }
        if (EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes256CbcUri))
        {
          keySize = 256;
        }
        _aesCipher.SetKeySize(keySize);
        _aesCipher.SetKey(key.ToArray());
        _ivLength = 16;
        if (IsGcmAlgorithm())
        {
          // GCM uses a 12-byte IV instead of the 16 bytes used for the other AES modes; the return
          // skips nothing else, because the AES branch has no later steps.
          _ivLength = 12;
          _aesCipher.SetAuthenticated(true);
          _aesCipher.SetTagLength(128);
          _aesCipher.SetCipherMode(6);
          return;
        }
      }
      else
      {
        if (SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), DesCbcUri))
        {
          _sessionKeyPacket = new SymmetricSessionKeyPacket(null, new object());
          _sessionKeyPacket.SetKey(key.ToArray());
          // Non-AES ciphers here use an 8-byte IV, matching a 64-bit block size.
          _ivLength = 8;
          return;
        }
        _defaultCipher = new FixedModeStream(null, new object());
        _defaultCipher.SetKey(key.ToArray());
        _ivLength = 8;
      }
    }

    public void AppendBase64Input(string data)
    {
      // Each call decodes only the data passed in and appends the bytes to the pending input, then
      // decrypts whatever can be decrypted so far; the final block is held until FinishDecryption
      // passes final as true.
      Base64Encoder decoder = new Base64Encoder(null, syncRoot);
      decoder.SetEncodedData(StringUtil.GetBytes(data));
      decoder.SetFormat(1);
      decoder.Decode();
      _inputBuffer.Append(decoder.GetDecodedData());
      ProcessInput(false);
    }

    public void DecryptStream(Core.StreamHelper input, Core.StreamHelper output)
    {
      // For streams the IV is read in one piece from the front of the input; a short read means
      // the cipher text is truncated and fails before any decryption.
      byte[] iv = new byte[_ivLength];
      if (input.Read(iv) != iv.Length)
      {
        throw (new EngineException("Cannot read IV"));
      }
      if (IsAesAlgorithm())
      {
        _aesCipher.SetIv(iv);
        _aesCipher.SetInputStream(input);
        _aesCipher.SetOutputStream(output);
        _aesCipher.DecryptStream();
        return;
      }
      if (SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), DesCbcUri))
      {
        _sessionKeyPacket.SetIv(iv);
        _sessionKeyPacket.SetInputStream(input);
        _sessionKeyPacket.SetOutputStream(output);
        _sessionKeyPacket.DecryptStream();
        return;
      }
      _defaultCipher.SetIv(iv);
      _defaultCipher.SetInputStream(input);
      _defaultCipher.SetOutputStream(output);
      _defaultCipher.DecryptStream();
    }

    public void FinishDecryption()
    {
      // Passing final lets the cipher finish the last block, so this must run once after all
      // Base64 input has been appended, or the tail of the plain text is missing.
      ProcessInput(true);
      LogDetail("Decrypting finished.");
      LogDebug(Format("Decrypt result: {0}", _decryptLog.GetValue()));
    }

    public string GetDecryptedText()
    {
      return _output.ToText();
    }

    public byte[] GetDecryptedBytes()
    {
      return _output.ToArray();
    }

    private void ProcessInput(bool final)
    {
      int length;
      ByteBuffer2 chunk;
      int state;
      // The whole buffered input is moved into a local chunk and removed from the input buffer, so
      // each byte is processed only once across calls.
      length = _inputBuffer.GetLength();
      chunk = new ByteBuffer2();
      chunk.Append(_inputBuffer.ToArray(), length);
      RemoveLeading(_inputBuffer, length);
      state = _state;
      int count;
      switch (state)
      {
        case 0:
          // The IV arrives as the first bytes of the decoded cipher text and may be split across
          // several Base64 chunks, so only the bytes still missing from the IV are taken here;
          // e.g. with a 16-byte IV, 10 bytes already held and a 40-byte chunk, 6 bytes are taken
          // and the other 34 go on to decryption.
          count = chunk.GetLength() > (_ivLength - _ivBuffer.GetLength()) ? _ivLength - _ivBuffer.GetLength() : chunk.GetLength();
          if (count > 0)
          {
            _ivBuffer.Append(chunk.ToArray(), count);
            RemoveLeading(chunk, count);
          }
          // Until the full IV has been collected nothing can be decrypted, so the call returns and
          // waits for more input; state stays 0.
          if (_ivBuffer.GetLength() != _ivLength)
          {
            return;
          }
          // The IV is handed to the cipher before the state switches, so every later chunk goes
          // straight to decryption without being checked for IV bytes.
          SetIv(_ivBuffer.ToArray());
          _state = 1;
          // Bytes left in the same chunk after the IV are decrypted at once; without this they
          // would be lost, since the chunk is not kept.
          DecryptBlock(chunk.ToArray(), final);
          break;
        case 1:
          DecryptBlock(chunk.ToArray(), final);
          break;
        default:
          return;
      }
    }

    private void SetIv(byte[] iv)
    {
      if (IsAesAlgorithm())
      {
        _aesCipher.SetIv(iv);
        return;
      }
      if (SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), DesCbcUri))
      {
        _sessionKeyPacket.SetIv(iv);
        return;
      }
      _defaultCipher.SetIv(iv);
    }

    private void DecryptBlock(byte[] data, bool final)
    {
      byte[] result = null;
      if (IsAesAlgorithm())
      {
        result = _aesCipher.Decrypt(data, final);
      }
      else
      {
        if (SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), DesCbcUri))
        {
          result = _sessionKeyPacket.Decrypt(data, final);
        }
        else
        {
          result = _defaultCipher.Decrypt(data, final);
        }
      }
      // Decryption may return no bytes for a chunk when it holds back data for the final block, so
      // empty results are neither logged nor written.
      if (result.Length != 0)
      {
        LogDecrypted(result);
        // With a sink set, plain text goes to the sink as text and is not kept here, so
        // GetDecryptedText and GetDecryptedBytes then return only what was kept without a sink.
        if (_sink != null)
        {
          _sink.WriteText(0, StringUtil.GetString(result));
          return;
        }
        _output.Append(result);
      }
    }

    private void LogDecrypted(byte[] data)
    {
      // Decrypted plain text is collected for the log only at log level 3, so sensitive data stays
      // out of logs at lower levels.
      if (GetStreamState() != null && GetStreamState().GetLogLevel() == 3)
      {
        _decryptLog.Append(StringUtil.GetString(data));
      }
    }
  }
}
