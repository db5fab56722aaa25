/*
 * Public operations of the OData service. Each builds a URL from _serviceRootUri, the resource
 * path and the query settings, prepares Accept, version and If-Match headers, and hands the
 * request to SendAndParse, whose response parsing refreshes the entries or the schema. Writes take
 * their body from the current entry, or from a small JSON or XML document for a single property,
 * and send the current entry's ETag unless the caller set If-Match. HandleOption exposes extra
 * settings and file loading. The On overrides and Notify methods forward engine callbacks to an
 * owner that implements IResponseSender, and OnHeaderSet also feeds server version headers into
 * ApplyServerVersion.
 */
using Core;
using static ibe200__QR;
using static ibe200__7Z;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ibe200.Database
{
  internal partial class ODataService : SenderBase {

    /// <summary>
    /// Creates the current entry on the server with method code 2, sending JSON when UseJson holds
    /// and Atom otherwise. A response body is parsed like any other, so a returned entity replaces
    /// _entries.
    /// </summary>
    public void PostEntry() {
      // With the auto version 3, metadata is fetched first. If that response carries an
      // OData-Version or DataServiceVersion header, OnHeaderSet can replace the auto value before
      // the header and body format is chosen below.
      if (_activeVersion == 3) { LoadMetadata(); }

      ResourceItem entry = GetCurrentEntry();
      string url = _serviceRootUri;
      url = AppendPath(url, _resourcePath, ShouldEncodeResourcePath());
      url = AppendQuery(url, _customQuery);

      SetAcceptHeader();
      SetVersionHeaders();
      if (UseJson()) {

        _qNE("application/json");
        SendAndParse(2, url, entry._wJb());

      } else {
        _qNE("application/atom+xml");
        SendAndParse(2, url, entry._iME(_xmlReader._iZd(), false, _activeVersion));
      }
    }


    /// <summary>
    /// Maps the method name onto the numeric codes: GET 1, POST 2, HEAD 3, PUT 5, DELETE 6. MERGE
    /// is sent with code 5 after passing MERGE to _OdE. Any other name is passed to _OdE and sent
    /// with code 1. A null or empty method means GET, and the url is used as given, without the
    /// service root.
    /// </summary>
    public void SendRawRequest(string method, string url, string body) {
      if (IsNullOrEmpty(method)) {
        method = "GET";
      }
      method = method.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
      int methodCode = 1; //"GET"
      if (EqualsIgnoreCase(method, "GET")) {
        methodCode = 1;
      } else if (EqualsIgnoreCase(method, "DELETE")) {
        methodCode = 6;
      } else if (EqualsIgnoreCase(method, "HEAD")) {
        methodCode = 3;
      } else if (EqualsIgnoreCase(method, "POST")) {
        methodCode = 2;
      } else if (EqualsIgnoreCase(method, "PUT")) {
        methodCode = 5;
      } else if (EqualsIgnoreCase(method, "MERGE")) {
        _OdE("MERGE");
        methodCode = 5;
      } else {
        _OdE(method);
      }

      SendRequest(methodCode, url, body);
    }


    /// <summary>
    /// Sends method code 6 to the current resource path, then applies _3pd to the current index of
    /// _entries.
    /// </summary>
    public void DeleteEntry() {
      // The current entry's ETag is sent as If-Match only when the caller has not already supplied
      // an If-Match header.
      if (!IsNullOrEmpty(GetETag()) && !HasHeader("If-Match")) {
        base.SetHeaders("If-Match:" + GetETag() + _yNb + base.GetHeaders());
      }

      string url = _serviceRootUri;
      url = AppendPath(url, _resourcePath, ShouldEncodeResourcePath());
      url = AppendQuery(url, _customQuery);

      SendRequest(6, url, "");

      _entries._3pd(_entryIndex);

      // If the index now points past the end, it moves to the last entry. When the list is empty
      // that index is -1, which SetEntryIndex treats as a full clear that also replaces
      // _emptyEntry.
      if (_entryIndex >= _entries._zNE()) {
        SetEntryIndex(_entries._zNE() - 1);
      }
    }


    /// <summary>
    /// Looks for the name in both the base class's per-request headers and the caller's _headers,
    /// lower-casing both sides. The name matches anywhere in that text, not only at the start of a
    /// header line.
    /// </summary>
    private bool HasHeader(string name) {
      string headers = base.GetHeaders() + _headers;
      if (IsNullOrEmpty(headers)) {
        return false;
      }
      headers = headers.ToLower(System.Globalization.CultureInfo.InvariantCulture);
      return headers.IndexOf(name.ToLower(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal) >= 0;
    }


    /// <summary>
    /// Resolves the entry with FindEntryForXPath and the part inside it with GetRelativeXPath, then
    /// asks the entry for the value. Error 207 is thrown when either step finds nothing.
    /// </summary>
    public string GetValueByXPath(string xpath) {
      ResourceItem entry =
          FindEntryForXPath(xpath);
      string relativePath =
          GetRelativeXPath(xpath,
             entry);

      if (entry != null && !IsNullOrEmpty(relativePath)) {
        return entry._d0B(relativePath);
      }

      throw new EngineException(207, "Invalid xPath, please check if xPath is correct.");
    }


    /// <summary>
    /// Uses the same resolution as GetValueByXPath, then writes the value through the entry's _wOD.
    /// </summary>
    public void SetValueByXPath(string xpath, string value) {
      ResourceItem entry =
          FindEntryForXPath(xpath);
      string relativePath =
          GetRelativeXPath(xpath,
             entry);

      if (entry != null && !IsNullOrEmpty(relativePath)) {
        entry._wOD(relativePath, value);
        return;
      }

      throw new EngineException(207, "Invalid xPath, please check if xPath is correct.");
    }


    /// <summary>
    /// Sends a GET for $metadata under the service root. ParseXmlResponse routes the edmx response
    /// to ParseMetadata, which replaces the schema lists. A root that already contains $metadata is
    /// used unchanged.
    /// </summary>
    public void LoadMetadata() {
      if (IsNullOrEmpty(_serviceRootUri)) {
        throw new EngineException(ErrorServiceRootMissing,
                      "The ServiceRootURI must be set before get schema.");
      }

      string url = _serviceRootUri;
      if (url.IndexOf("$metadata", StringComparison.Ordinal) < 0) {
        url = AppendPath(url, "$metadata", false);
      }

      SendRequest(1, url, "");
    }


    /// <summary>
    /// Builds the query URL and issues a GET whose response replaces _entries. The first appended
    /// option gets ? and later ones get &amp;. A root svc with path Orders and only $top set to 5
    /// becomes svc/Orders?$top= followed by 5 as passed through _WRC.
    /// </summary>
    public void ExecuteQuery() {
      if (IsNullOrEmpty(_serviceRootUri)) {
        throw new EngineException(ErrorServiceRootMissing,
                      "The ServiceRootURI must be set before do action.");
      }

      string url = _serviceRootUri;
      url = AppendPath(url, _resourcePath, ShouldEncodeResourcePath());
      url = AppendQuery(url, _customQuery);
      if (!IsNullOrEmpty(_filter)) {
        url = AppendQuery(url, "$filter=" + _WRC(_filter, true));
      }

      if (!IsNullOrEmpty(_orderBy)) {
        url = AppendQuery(url, "$orderby=" + _WRC(_orderBy, true));
      }

      if (!IsNullOrEmpty(_select)) {
        url = AppendQuery(url, "$select=" + _WRC(_select, true));
      }

      if (!IsNullOrEmpty(_skip)) {
        url = AppendQuery(url, "$skip=" + _WRC(_skip, true));
      }

      if (!IsNullOrEmpty(_top)) {
        url = AppendQuery(url, "$top=" + _WRC(_top, true));
      }

      // _nextLink holds only the skip token from the last response that carried one, or the value
      // given to SetNextLink. It is sent whenever it is non-empty and is not cleared here.
      if (!IsNullOrEmpty(_nextLink)) {
        url = AppendQuery(url, "$skiptoken=" + _WRC(_nextLink, true));
      }

      SetAcceptHeader();
      SetVersionHeaders();

      SendRequest(1, url, "");
    }


    public override void Reset() {
        ResetState();
    }


    /// <summary>
    /// Entity sets are matched by their unqualified name, ignoring case. Selecting one also resets
    /// the property and navigation cursors through SetEntitySetIndex.
    /// </summary>
    public void SetEntitySetByName(string name) {
        int index = FindByName(_entitySets, name, false);

        if (index < 0) {
            throw new EngineException(ErrorIndexOutOfBounds, "Could not find schema entity: " + name + ".");
        }

        SetEntitySetIndex(index);
    }


    /// <summary>
    /// Looks the name up among the properties of the entity type behind the current entity set. A
    /// missing entity set and a missing property both raise ErrorIndexOutOfBounds, while an
    /// unresolvable entity type raises ErrorEntityNotFound from GetCurrentEntityType.
    /// </summary>
    public void SetPropertyByName(string name) {
        EntityTypeInfo entityType = GetCurrentEntityType();
        if (entityType == null) {
            throw new EngineException(ErrorIndexOutOfBounds,
                          "Could not find schema property: " + name + ".");
        }

        int index = FindByName(entityType._Cbe(), name, false);
        if (index < 0) {
            throw new EngineException(ErrorIndexOutOfBounds, "Could not find schema property: " + name + ".");
        }

        SetPropertyIndex(index);
    }


    /// <summary>
    /// The complex type index is stored before SetComplexPropertyIndex(0) runs. A complex type with
    /// no properties therefore stays selected even though that call throws ErrorIndexOutOfBounds.
    /// </summary>
    public void SetComplexTypeByName(string name) {
        int index = FindByName(_complexTypes, name, false);

        if (index < 0) {
            throw new EngineException(ErrorIndexOutOfBounds,
                          "Could not find schema complex type: " + name + ".");
        }

        _complexTypeIndex = index;
        SetComplexPropertyIndex(0);
    }


    /// <summary>
    /// Replaces the current entry on the server with method code 5 and a full JSON or Atom body
    /// built from the entry. If-Match is added as in DeleteEntry, and any response body replaces
    /// _entries.
    /// </summary>
    public void UpdateEntry() {
      ResourceItem entry = GetCurrentEntry();

      if (!IsNullOrEmpty(GetETag()) && !HasHeader("If-Match")) {
        base.SetHeaders("If-Match:" + GetETag() + _yNb + base.GetHeaders());
      }

      string url = _serviceRootUri;
      url = AppendPath(url, _resourcePath, ShouldEncodeResourcePath());
      url = AppendQuery(url, _customQuery);

      SetAcceptHeader();
      SetVersionHeaders();
      if (UseJson()) {
        _qNE("application/json");
        SendAndParse(5, url, entry._wJb());
      } else {
        _qNE("application/atom+xml");
        SendAndParse(5, url, entry._iME(_xmlReader._iZd(), false, _activeVersion));
      }
    }


    public void SendPropertyUpdate(string xpath, string value) {
      byte[] body;
      bool updateLocal = true;
      string methodOverride = "";

      if (_activeVersion == 3) {
          LoadMetadata();
      }

      string url, etag;

      if (UseJson()) {
        int valueType;
        // The value type comes from the existing JSON value. When the path is absent, type 2 is
        // used and the local copy is not updated afterwards.
        if (_jsonReader._HJA(xpath)) {
          valueType = _jsonReader._5Bd();
        } else {
          valueType = 2;
          updateLocal = false;
        }

        string typeName = GetCurrentTypeName();
        // The type name is sent with a leading #, added when missing, so Model.Order becomes
        // #Model.Order.
        if (!StringUtil._DRA(typeName) && typeName[0] != '#') {
          typeName = "#" + typeName;
        }

        ObjectList fields = new ObjectList();
        if (!StringUtil._DRA(typeName)) {
          fields.Add(new NameValuePair2("@odata.type", typeName,
                          2
                          ));
        }

        fields.Add(new NameValuePair2(xpath, value, valueType
                ));

        JsonBodyWriter jsonWriter = new JsonBodyWriter();
        body = jsonWriter._xHB(fields);
        methodOverride = "PATCH";
        _qNE("application/json");
      } else {
        _xmlReader._2qd(xpath);
        XmlNode node = _xmlReader._vVE;
        SoapXmlWriter xmlWriter = new SoapXmlWriter(null, _Pd);
        xmlWriter._eNE(" ");
        xmlWriter._CZc(_fdf, true, true);
        xmlWriter._QBE(node._GnA(), node._Wx());

        for (int i = 0; i < _xmlReader._iZd()._zNE(); i++) {
          NamespaceDecl namespaceDecl =
              (NamespaceDecl)_xmlReader._iZd()._ikd(i);

          string attributeName = "xmlns";
          if (!IsNullOrEmpty(namespaceDecl._Wo())) {
            attributeName = attributeName + ":" + namespaceDecl._Wo();
          }

          xmlWriter._5bE(attributeName, "", namespaceDecl._hjd());
        }

        for (int j = 0; j < node._35e._zNE(); j++) {
          AtomLink attribute =
              (AtomLink)node._35e._dCD(j);

          string qualifiedName = attribute._YRd();
          if (!IsNullOrEmpty(qualifiedName)) {
            qualifiedName += ":";
          }

          qualifiedName += attribute._bAE();
          xmlWriter._5bE(qualifiedName, attribute._O3E(), attribute._2bc());
        }

        xmlWriter._jhe(value);
        xmlWriter._CqD();
        body = xmlWriter._qL();
        _qNE("application/xml");
      }

      if (!IsNullOrEmpty(GetETag()) && !HasHeader("If-Match")) {
        base.SetHeaders("If-Match:" + GetETag() + _yNb + base.GetHeaders());
      }

      url = _serviceRootUri;
      url = AppendPath(url, _resourcePath, ShouldEncodeResourcePath());
      url = AppendQuery(url, _customQuery);

      if (!StringUtil._DRA(methodOverride)) {
        _OdE(methodOverride);
      }
      // The override is cleared in finally, so a failed send does not carry PATCH into later
      // requests.
      try {
        SendAndParse(5, url, body);
      } finally {

        if (!StringUtil._DRA(methodOverride)) {
          _OdE("");
        }

      }

      if (updateLocal) {
        SetValueByXPath(xpath, value);
      }

      // The ETag from the response headers replaces the current entry's, so a following update or
      // delete sends the server's latest value.
      etag = GetResponseETag();
      if (!IsNullOrEmpty(etag)) {
        SetETag(etag);
      }
    }


    public bool HasXPathNode(string xpath) {
        return _xmlReader._K9(xpath);

    }


    /// <summary>
    /// Handles the options this class knows and passes the rest to the base class. The _ahB()
    /// branches return the current value as text; the others apply the option and return an empty
    /// string. ReadFile and ReadJSONFile load a local file in chunks of _5oE bytes and parse it
    /// exactly like a response, so it replaces _entries or the schema. A read failure raises _6bc,
    /// and errors while closing are ignored.
    /// </summary>
    protected internal override string HandleOption(ConfigItem option) {
      if (option._Kxc("TransferredHeaders")) {
        if (option._ahB()) {
          return _T7d();
        }
      } else if ((option._Kxc("ReadFile") || option._Kxc("ReadJSONFile")) && !option._ahB()) {

          ByteBuffer buffer =
              new  ByteBuffer();
          StreamHelper stream = null;
          try {

            stream = StreamHelper._snb(new BufferedStreamReader(StreamHelper._2SB(new FileInputStream(option._eb()))));

            byte[] chunk = new byte[_5oE];
            int read = 0;
            while ((read = stream._9Ad(chunk, 0, chunk.Length)) > 0) {
              buffer._kJb(chunk, 0, read);
            }
          } catch (System.IO.IOException) {
            throw new EngineException(_6bc,
                          "Can't read file \"" + option._eb() + "\".");
          } finally {
            if (stream != null) {
              try {
                stream._lH();
              } catch (System.IO.IOException) {
              }
            }
          }

          if (option._Kxc("ReadJSONFile")) {
            // The empty content type passed here is what ResourceItem._GK receives for every item
            // read from the file.
            ParseJsonResponse(buffer._4oB(), "");
          } else {
            ParseXmlResponse(buffer._4oB());
          }
      } else if (option._Kxc("NameAndEmailFormat")) {
        if (option._ahB()) {
          return ((int)GetNameAndEmailFormat()).ToString() ?? "";

        }

        SetNameAndEmailFormat(option._6iD());
      } else if (option._Kxc("GenerateEntryXML") && option._ahB()) {
          return StringUtil._X1e(GetCurrentEntry()._iME(_xmlReader._iZd(), true, _activeVersion));
      } else if (option._Kxc("EncodeResourcePath")) {
        if (option._ahB()) {
          return ShouldEncodeResourcePath().ToString() ?? "";
        }

        SetEncodeResourcePath(option._wBB());

      } else if (option._Kxc("RequestFormat")) {
        if (option._ahB()) {
          return ((int)_requestFormat).ToString() ?? "";
        } else {
          // Stored without a range check. For versions 2 and 3, SetAcceptHeader sets no Accept
          // value when the format is neither 0 nor 1.
          _requestFormat = option._6iD();
        }
      } else {
        return base.HandleOption(option);
      }

      return "";
    }

    /// <summary>
    /// The Notify and On methods forward to _events only when the owner passed to the constructor
    /// implements IResponseSender.
    /// </summary>
    public virtual void NotifyEntitySet(string name) {
      if (_events != null) {
        _events.SendCommand(name);
      }
    }

    private void NotifyEntry(ResourceItem entry) {
      NotifyEntryData(entry._z7E(), entry._ugC(), entry._lkE(), entry._WAB());
    }


    public virtual void NotifyEntryData(string id, string editLink, string entityId, string etag) {
      if (_events != null) {
        _events.SendFourFieldCommand(id, editLink, entityId, etag);
      }
    }


    public virtual void NotifyProperty(string name, string type, bool nullable) {
      if (_events != null) {
        _events.SendFlaggedCommand(name, type, nullable);
      }
    }


    public override void OnStatusChanged(int code, string description) {
      if (_events != null) {
        _events.ReportPartnerCode(code, description);
      }
    }


    public override void OnResponseHeader(int code, string text) {
      base.OnResponseHeader(code, text);
      if (_events != null) {
        _events.ReportPartnerText(code, text);
      }
    }


    /// <summary>
    /// Version headers are applied before the header is forwarded, so _activeVersion already
    /// reflects the server when the owner sees it.
    /// </summary>
    public override void OnHeaderSet(string name, string value) {
      if (StringUtil._YKe(name, "OData-Version") || StringUtil._YKe(name, "DataServiceVersion")) {
        ApplyServerVersion(value);
      }

      if (_events != null) {
        _events.ReportResponseText(name, value);
      }
    }


    public override void OnRequestSent(string value1, string value2, string value3, string value4, string value5, bool flag) {
      if (_events != null) {
        _events.ReportResponseEnvelope(value1, value2, value3, value4, value5, flag);
      }
    }


    /// <summary>
    /// This callback and the next two forward only stage 1; other stages are dropped.
    /// </summary>
    public override void OnStage(int stage) {
      if (stage == 1 && _events != null) {
        _events.ReportResponseCode(stage);
      }
    }


    public override void OnDataChunk(int stage, long offset, int length, byte[] data) {
      if (stage == 1 && _events != null) {
        _events.ReportResponseChunk(stage, offset, length, data);
      }
    }


    public override void OnDataEnd(int stage) {
      if (stage == 1 && _events != null) {
        _events.ReportPartnerCount(stage);
      }
    }


    public override void OnMessageStatus(int code, string message) {
      if (_events != null) {
        _events.ReportResponse(code, message);
      }
    }


    public override void OnMessage(string name, int code, string message) {
      if (_events != null) {
        _events.ReportResponseNamed(name, code, message);
      }
    }


    public override void OnLog(int level, string message, string category) {
      if (_events != null) {
        _events.ReportResponseDetail(level, message, category);
      }
    }


  }
}
