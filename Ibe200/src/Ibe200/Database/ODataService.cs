/*
 * Holds the service's constants, state and selection logic, plus the send-and-parse pipeline every
 * request goes through. Two cursor chains share this state. One is an entry index into _entries,
 * whose selection also sets the resource path. The other is a schema chain in which the entity set
 * determines the entity type by qualified name, the current property determines the complex type,
 * and the navigation and complex property indexes depend on those. Setters check bounds and throw
 * ErrorIndexOutOfBounds, while getters fall back to _emptyEntry or null. SendAndParse merges
 * headers, sends, clears the per-request headers and routes the decoded response to the JSON or
 * XML parser.
 */
using Core;
using static ibe200__AkE;
using static ibe200__cW;
using static ibe200__QR;
using static ibe200__7Z;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ibe200.Database
{
  internal partial class ODataService : SenderBase {
    /// <summary>
    /// Error codes raised with EngineException. 432 is used by every index setter and by the
    /// by-name lookups.
    /// </summary>
    public const int ErrorIndexOutOfBounds = 432;

    public const int ErrorServiceRootMissing = 901;

    public const int ErrorServerResponse = 902;

    public const int ErrorEntityNotFound = 903;

    public const int ErrorFormatRange = 905;

    public const int ErrorNotImplemented = 906;

    public const int ModeNone = 0;

    public const int ModeRead = 1;

    public const int ModeWrite = 2;

    public const int ModeBatch = 3;

    public const int FormatAtom = 0;

    public const int FormatJsonVerbose = 1;

    public const int NameAndEmailNone = 0;

    public const int NameAndEmailShort = 1;

    public const int NameAndEmailFull = 2;

    public const string AtomNamespace = "http://www.w3.org/2005/Atom";

    public const string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";

    public const string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

    public const string SchemeNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";

    public const string ODataDataNamespace = "http://docs.oasis-open.org/odata/ns/data";

    public const string ODataMetadataNamespace = "http://docs.oasis-open.org/odata/ns/metadata";

    public const string ODataSchemeNamespace = "http://docs.oasis-open.org/odata/ns/scheme";

    /// <summary>
    /// Set only when the owner implements IResponseSender; the notification methods check it for
    /// null before use.
    /// </summary>
    private IResponseSender _events;

    private int _entitySetIndex;

    private int _propertyIndex;

    private int _complexPropertyIndex;

    private int _navigationIndex;

    private int _complexTypeIndex;

    private int _entryIndex;

    private int _nameAndEmailFormat;

    /// <summary>
    /// Holds the last XML response or metadata, and also supplies the namespace declarations used
    /// when XML bodies are written.
    /// </summary>
    private ElementTree _xmlReader;

    private JsonPathReader _jsonReader;

    private int _totalCount;

    /// <summary>
    /// Read by SetAcceptHeader and UseJson as 0 or 1; set through the RequestFormat option.
    /// </summary>
    private int _requestFormat;

    private string _serviceRootUri = "";

    private string _resourcePath = "";

    private string _customQuery = "";

    private string _filter = "";

    private string _orderBy = "";

    private string _select = "";

    private string _skip = "";

    private string _top = "";

    /// <summary>
    /// Holds only the skip token text, not a full link; ExecuteQuery sends it as $skiptoken.
    /// </summary>
    private string _nextLink = "";

    private ResponseContext _context = new ResponseContext();

    /// <summary>
    /// Entries of the last parsed response; their stored paths use one-based positions in this
    /// list.
    /// </summary>
    private ObjectList _entries = new ObjectList();

    private ObjectList _entitySets = new ObjectList();

    private ObjectList _entityTypes = new ObjectList();

    private ObjectList _complexTypes = new ObjectList();

    /// <summary>
    /// Returned by GetCurrentEntry whenever the index is out of range, so entry getters and setters
    /// act on it instead of failing on null. SetEntryIndex(-1) and ResetState replace it.
    /// </summary>
    private ResourceItem _emptyEntry = new ResourceItem();

    /// <summary>
    /// Caller-supplied headers, kept apart from the base class's per-request headers and appended
    /// to them at each send.
    /// </summary>
    private string _headers = "";

    /// <summary>
    /// _dataVersion is the configured version and _activeVersion the one in use. Both start at 3,
    /// the auto setting, and ApplyServerVersion changes only _activeVersion.
    /// </summary>
    private int _dataVersion = 3;

    private int _activeVersion = 3;

    private bool _encodeResourcePath = true;

    public ODataService(object owner, object config)
        : base(owner, config) {
      if (owner is IResponseSender) {
        _events = (IResponseSender) owner;
      }
      // Both readers are created before ResetState below, which calls methods on each of them.
      _xmlReader = new ElementTree(null, config);
      _jsonReader = new JsonPathReader(null, config);
      ResetState();
    }


    public override void Dispose(bool disposing) {
      if (_xmlReader != null) {
        _xmlReader.Dispose();
      }
      if (_jsonReader != null) {
        _jsonReader.Dispose();
      }
      base.Dispose(disposing);
    }


    /// <summary>
    /// Caller headers land in _headers after HeaderEncoder._A0e. The class calls base.SetHeaders
    /// directly for the per-request headers it builds itself.
    /// </summary>
    public override void SetHeaders(string value) {
      _headers = HeaderEncoder._A0e(value);
    }


    public override string GetHeaders() {
      return _headers;
    }


    public int GetTotalCount() {
      return _totalCount;
    }


    public bool ShouldEncodeResourcePath() {
      return _encodeResourcePath;
    }


    public void SetEncodeResourcePath(bool value) {
      _encodeResourcePath = value;
    }


    public void SetNextLink(string value) {
      _nextLink = value;
    }


    public string GetNextLink() {
      return _nextLink;
    }


    public ResponseContext GetContext() {
      return _context;
    }


    public void SetContext(ResponseContext value) {
      _context = value;
    }


    public string GetCurrentEntryId() {
      return GetCurrentEntry()._z7E();
    }


    public void SetCurrentEntryId(string value) {
      GetCurrentEntry()._Kue(value);
    }


    public string GetCurrentPropertyValue() {
      return GetCurrentEntry()._zDA(_nameAndEmailFormat);
    }


    public void SetCurrentPropertyValue(string value) {
      GetCurrentEntry()._otD(_nameAndEmailFormat, value);
    }


    public int GetEntryCount() {
      return _entries._zNE();
    }


    public string GetETag() {
      return GetCurrentEntry()._WAB();
    }


    public void SetETag(string value) {
      GetCurrentEntry()._flc(value);
    }


    public int GetEntryIndex() {
      return _entryIndex;
    }


    /// <summary>
    /// -1 empties the entry list and starts a fresh _emptyEntry. Any other index must lie within
    /// the entries, or ErrorIndexOutOfBounds is thrown.
    /// </summary>
    public void SetEntryIndex(int index) {
      if (index == -1) {
        _entryIndex = 0;
        _entries.Clear();
        _emptyEntry = new ResourceItem();

        return;
      }

      if (index < 0 || index >= GetEntryCount()) {
        throw new EngineException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
      }
      SelectEntry(index);
    }


    /// <summary>
    /// Selecting an entry also moves _resourcePath to that entry's _Tp(), so later updates and
    /// deletes address it. An out-of-range index takes the path from _emptyEntry.
    /// </summary>
    private void SelectEntry(int index) {
      _entryIndex = index;
      _resourcePath = GetCurrentEntry()._Tp();
    }


    private ResourceItem GetCurrentEntry() {
      if (_entryIndex < 0 || _entryIndex >= GetEntryCount()) {
        return _emptyEntry;
      }
      return (ResourceItem) _entries._ikd(_entryIndex);
    }


    public ObjectList GetCurrentProperties() {
        return GetCurrentEntry()._FFC();
    }


    public ObjectList GetCurrentAssociations() {
      return GetCurrentEntry()._HDE();
    }


    public string GetCurrentEntityId() {
      return GetCurrentEntry()._lkE();
    }


    public void SetCurrentEntityId(string value) {
      GetCurrentEntry()._1oB(value);
    }


    public string GetCurrentEditLink() {
      return GetCurrentEntry()._ugC();
    }


    public void SetCurrentEditLink(string value) {
      GetCurrentEntry()._JVA(value);
    }


    public string GetCurrentTypeName() {
      return GetCurrentEntry()._9hC();
    }


    public void SetCurrentTypeName(string value) {
      GetCurrentEntry()._Pge(value);
    }


    public string GetCurrentReadLink() {
      return GetCurrentEntry()._WIb();
    }


    public string GetCurrentMediaLink() {
      return GetCurrentEntry()._7SA();
    }


    public void SetCurrentMediaLink(string value) {
      GetCurrentEntry()._xjc(value);
    }


    public string GetCustomQuery() {
      return _customQuery;
    }


    public void SetCustomQuery(string value) {
      _customQuery = value;
    }


    public string GetFilterExpression() {
      return _filter;
    }


    public void SetFilterExpression(string value) {
      _filter = value;
    }


    public string GetOrderByExpression() {
      return _orderBy;
    }


    public void SetOrderByExpression(string value) {
      _orderBy = value;
    }


    public string GetSelectExpression() {
      return _select;
    }


    public void SetSelectExpression(string value) {
      _select = value;
    }


    public string GetSkipCount() {
      return _skip;
    }


    public void SetSkipCount(string value) {
      _skip = value;
    }


    public string GetTopCount() {
      return _top;
    }


    public void SetTopCount(string value) {
      _top = value;
    }


    public string GetCurrentPath() {
      return _resourcePath;
    }


    public void SetCurrentPath(string value) {
      _resourcePath = value;
    }


    public int GetDataVersion() {
      return _dataVersion;
    }


    /// <summary>
    /// Sets both the configured and the active version, discarding any version learned from server
    /// headers.
    /// </summary>
    public void SetDataVersion(int value) {
      _dataVersion = value;
      _activeVersion = value;
    }


    /// <summary>
    /// Returns null when the index is outside the navigation properties of the current entity type.
    /// Like the other schema getters here, it can throw ErrorEntityNotFound through
    /// GetCurrentEntityType.
    /// </summary>
    public NavigationProperty GetCurrentNavigationProperty() {
      if (_navigationIndex < 0 || _navigationIndex >= GetNavigationPropertyCount()) {
        return null;
      }
      return (NavigationProperty) GetCurrentEntityType()._pOb()._ikd(_navigationIndex);
    }


    public int GetNavigationPropertyCount() {
      EntityTypeInfo entityType = GetCurrentEntityType();
      if (entityType == null) {
        return 0;
      }
      return entityType._pOb()._zNE();
    }


    public int GetNavigationIndex() {
      return _navigationIndex;
    }


    public void SetNavigationIndex(int index) {
      if (index < 0 || index >= GetNavigationPropertyCount()) {
        throw new EngineException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
      }
      SelectNavigation(index);
    }


    private void SelectNavigation(int index) {
      _navigationIndex = index;
    }


    public EntitySetInfo GetCurrentEntitySet() {
      if (_entitySetIndex < 0 || _entitySetIndex >= GetEntitySetCount()) {
        return null;
      }
      return (EntitySetInfo) _entitySets._ikd(_entitySetIndex);
    }


    /// <summary>
    /// Resolves the current entity set's type name, qualified, against _entityTypes. Null means no
    /// entity set is in range, while a name with no matching type throws ErrorEntityNotFound.
    /// </summary>
    private EntityTypeInfo GetCurrentEntityType() {
      EntitySetInfo entitySet = GetCurrentEntitySet();
      if (entitySet == null) {
        return null;
      }
      int typeIndex = FindByName(_entityTypes, entitySet._FLb(), true);
      if (typeIndex < 0) {
        throw new EngineException(ErrorEntityNotFound, "Cannot find entity type: " + entitySet._FLb() + ".");
      }
      return (EntityTypeInfo) _entityTypes._ikd(typeIndex);
    }


    public int GetEntitySetCount() {
      return _entitySets._zNE();
    }


    public int GetEntitySetIndex() {
      return _entitySetIndex;
    }


    public void SetEntitySetIndex(int index) {
      if (index < 0 || index >= GetEntitySetCount()) {
        throw new EngineException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
      }
      SelectEntitySet(index);
    }


    /// <summary>
    /// Changing the entity set resets the property cursor, which also recomputes the complex type.
    /// It then notifies the owner of each property of the new type in order and resets the
    /// navigation cursor to 0.
    /// </summary>
    private void SelectEntitySet(int index) {
      _entitySetIndex = index;
      SelectProperty(0);
      EntityTypeInfo entityType = GetCurrentEntityType();
      if (entityType != null) {
        for (int i = 0; i < entityType._Cbe()._zNE(); i++) {
          EntityProperty property = (EntityProperty) GetCurrentEntityType()._Cbe()._ikd(i);
          NotifyProperty(property._KSe(), property._fOA(), property._uF());
        }
      }

      SelectNavigation(0);
    }


    public string[] GetEntityKeyNames() {
      EntityTypeInfo entityType = GetCurrentEntityType();
      if (entityType == null) {
        return null;
      }
      return entityType._6ND();
    }


    public EntityProperty GetCurrentProperty() {
      if (_propertyIndex < 0 || _propertyIndex >= GetPropertyCount()) {
        return null;
      }
      return (EntityProperty) GetCurrentEntityType()._Cbe()._ikd(_propertyIndex);
    }


    public int GetPropertyCount() {
      EntityTypeInfo entityType = GetCurrentEntityType();
      if (entityType == null) {
        return 0;
      }
      return entityType._Cbe()._zNE();
    }


    public int GetPropertyIndex() {
      return _propertyIndex;
    }


    public void SetPropertyIndex(int index) {
      if (index < 0 || index >= GetPropertyCount()) {
        throw new EngineException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
      }
      SelectProperty(index);
    }


    /// <summary>
    /// An index outside the properties, such as 0 on a type without properties, sets the index to 0
    /// and leaves the complex type index as it was. A valid index looks up the property's type
    /// name, qualified, among the complex types. A name such as Edm.String with no matching complex
    /// type gives -1, so GetCurrentComplexType returns null.
    /// </summary>
    private void SelectProperty(int index) {
      if (index < 0 || index >= GetPropertyCount()) {
        _propertyIndex = 0;
        return;
      }
      _propertyIndex = index;
      _complexTypeIndex = FindByName(_complexTypes, GetCurrentProperty()._fOA(), true);
      SelectComplexProperty(0);
    }


    public ComplexTypeInfo GetCurrentComplexType() {
      if (_complexTypeIndex < 0 || _complexTypeIndex >= _complexTypes._zNE()) {
        return null;
      }
      return (ComplexTypeInfo) _complexTypes._ikd(_complexTypeIndex);
    }


    public EntityProperty GetCurrentComplexProperty() {
      ComplexTypeInfo complexType = GetCurrentComplexType();
      if (complexType == null) {
        return null;
      }
      if (_complexPropertyIndex < 0 || _complexPropertyIndex >= complexType._Cbe()._zNE()) {
          return null;
      }
      return (EntityProperty) complexType._Cbe()._ikd(_complexPropertyIndex);
    }


    public int GetComplexPropertyCount() {
      ComplexTypeInfo complexType = GetCurrentComplexType();
      if (complexType == null) {
        return 0;
      }
      return complexType._Cbe()._zNE();
    }


    public int GetComplexPropertyIndex() {
      return _complexPropertyIndex;
    }


    public void SetComplexPropertyIndex(int index) {
      if (index < 0 || index >= GetComplexPropertyCount()) {
        throw new EngineException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
      }
      SelectComplexProperty(index);
    }


    private void SelectComplexProperty(int index) {
      _complexPropertyIndex = index;
    }


    public string GetServiceRootUri() {
      return _serviceRootUri;
    }


    public void SetServiceRootUri(string value) {
      _serviceRootUri = value;
    }


    private int GetNameAndEmailFormat() {
      return _nameAndEmailFormat;
    }


    /// <summary>
    /// Accepts 0 to 2, matching the NameAndEmail constants. The value is passed to the entry
    /// whenever the current property value is read or written.
    /// </summary>
    private void SetNameAndEmailFormat(int value) {
      if (value < 0 || value > 2) {
        throw new EngineException(ErrorFormatRange, "NameAndEmailFormat must be between 0 and 2.");
      }
      _nameAndEmailFormat = value;
    }


    /// <summary>
    /// Clears the schema, entries, cursors, caller headers and both readers, and sets the version
    /// back to auto. The service root, resource path, query expressions, next link, request format
    /// and name and email format keep their values.
    /// </summary>
    private void ResetState() {
      _entitySets.Clear();
      _entityTypes.Clear();
      _complexTypes.Clear();
      _entitySetIndex = 0;
      _propertyIndex = 0;
      _complexPropertyIndex = 0;
      _navigationIndex = 0;
      _complexTypeIndex = 0;

      _headers = "";

      _context = new ResponseContext();
      _emptyEntry = new ResourceItem();

      _entryIndex = 0;
      _entries.Clear();
      _xmlReader._u6b();
      _jsonReader._oj();
      _totalCount = 0;
      _encodeResourcePath = true;
      SetDataVersion(3);

      _tc();
    }


    internal static bool IsNullOrEmpty(string value) {
      return value == null || !(value.Length > 0);
    }


    /// <summary>
    /// A null or empty value on either side gives false, so two empty strings do not count as
    /// equal. Otherwise both are lower-cased with the invariant culture and compared.
    /// </summary>
    internal static bool EqualsIgnoreCase(string first, string second) {
      if (IsNullOrEmpty(first) || IsNullOrEmpty(second)) {
        return false;
      }
      return first.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals(second.ToLower(System.Globalization.CultureInfo.InvariantCulture));
    }


    /// <summary>
    /// Joins with one slash unless the url already ends in one: svc and Orders give svc/Orders, and
    /// so do svc/ and Orders. An empty path returns the url, and an empty url returns the path
    /// without passing it through _WRC.
    /// </summary>
    private string AppendPath(string url, string path, bool encode) {
      if (IsNullOrEmpty(path)) {
        return url;
      }
      if (IsNullOrEmpty(url)) {
        return path;
      }
      if (encode) {
        path = _WRC(path, false);
      }
      return url + (url.EndsWith("/", StringComparison.Ordinal)
          ? ""
          : "/") + path;
    }


    /// <summary>
    /// Starts the query with ? when the url has none yet and continues with &amp; otherwise; an
    /// empty query leaves the url unchanged.
    /// </summary>
    private string AppendQuery(string url, string query) {
      if (IsNullOrEmpty(query)) {
        return url;
      }
      return url + (url.IndexOf("?", StringComparison.Ordinal) < 0
          ? "?"
          : "&") + query;
    }


    /// <summary>
    /// An empty body is replaced by ProcessorBase._RGA; other text is converted to bytes by
    /// TextEncoding._fTc.
    /// </summary>
    private void SendRequest(int method, string url, string body) {
      if (IsNullOrEmpty(body)) {
        SendAndParse(method, url, ProcessorBase._RGA);
        return;
      }
      SendAndParse(method, url, TextEncoding._fTc(body));
    }


    /// <summary>
    /// Performs one request and feeds its response to the parsers, so every public operation that
    /// sends ends up refreshing entries or schema from the reply.
    /// </summary>
    private void SendAndParse(int method, string url, byte[] body) {
      EngineException error = null;
      _Q0b(1);
      _BkD(url);
      _Mud(body);
      // The caller's _headers are appended after the per-request headers, such as If-Match or the
      // version headers, that the calling method built.
      if (GetHeaders().Length > 0) {
        base.SetHeaders(base.GetHeaders() + GetHeaders());
      }
      // An EngineException from the send is held back, so that the per-request headers are cleared
      // and the body is read before it is rethrown or replaced.
      try {
        _nU(method);
      } catch (EngineException ex) {
        error = ex;
      }
      // Clearing here means headers added through base.SetHeaders apply to this one request only.
      base.SetHeaders("");
      byte[] data = _UfA();
      string text = "";
      // A body starting with the _utf8Bom bytes is decoded from just after them.
      if (ByteBuffer._4Cf(data, _utf8Bom)) {
        text = TextEncoding._jwD(data, _utf8Bom.Length, data.Length - _utf8Bom.Length);
      } else {
        text = TextEncoding._z5A(data);
      }
      // After a failed send, the caught exception is rethrown when the body is empty, or when its
      // code is 151 and _pMb(_oud()) starts with 4. Any other body becomes the message of an
      // ErrorServerResponse.
      if (error != null) {
        if (IsNullOrEmpty(text) || error._55A() == 151 && _pMb(_oud()).StartsWith("4", StringComparison.Ordinal)) {
          throw error;
        }
        throw new EngineException(ErrorServerResponse, text);
      }
      if (IsNullOrEmpty(text)) {
        return;
      }
      // Only a _9bc() value exactly equal to application/json selects the JSON parser, which also
      // gets the response Content-Type header; everything else is parsed as XML.
      if (_9bc().Equals("application/json")) {
        string contentType = HeaderEncoder2._fze(_Woe, "Content-Type").GetValue();
        ParseJsonResponse(text, contentType);
        return;
      }
      ParseXmlResponse(text);
    }

  }
}
