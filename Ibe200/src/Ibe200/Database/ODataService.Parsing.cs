/*
 * Turns OData response text into the service's in-memory state and prepares the request headers
 * that depend on the version. ParseJsonResponse and ParseXmlResponse fill _entries with
 * ResourceItem objects, store paging tokens in _nextLink and the feed count in _totalCount, and
 * turn server error bodies into EngineException. An edmx root is handed to ParseMetadata, which
 * rebuilds the entity set, entity type and complex type lists and, for the older schema form,
 * joins navigation properties to their associations. FindEntryForXPath and GetRelativeXPath split
 * a caller's path into the target entry and the part inside that entry. ApplyServerVersion,
 * SetAcceptHeader and SetVersionHeaders share _activeVersion, and ApplyServerVersion may change it
 * from response headers.
 */
using Core;
using static ibe200__AkE;
using static ibe200__cW;
using static ibe200__QR;
using static ibe200__7Z;
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Ibe200.Database
{
  internal partial class ODataService : SenderBase {

    private void ParseJsonResponse(string json, string contentType) {
        _jsonReader._oj();
        _jsonReader._wbd(true);
        _jsonReader._YYE(true);

        _jsonReader._qHB(json);
        _jsonReader._LLD("/");

        int metadataLevel = ResourceItem._GK(contentType);

        if (_jsonReader._HJA("/json/@odata.context")) {
            string context = _jsonReader._2Wd();

            if (_jsonReader._HJA("/json/value")) {
              // Entries are rebuilt only when _5Bd() reports 1 for the value member. Otherwise the
              // old entries stay, but SelectEntry(0) below still runs.
              if (_jsonReader._5Bd() == 1) {
                _entries.Clear();
                int child = 1;
                // Walks the top-level members by one-based position, so the value array and
                // @odata.nextLink are both found whatever order they come in.
                while (_jsonReader._HJA("/json/[" + (child++) + "]")) {

                  string name = _jsonReader._OLc();
                  if (EqualsIgnoreCase("value", name)) {
                    int position = 1;
                    // The first item is addressed as [1] and later ones with the relative form
                    // ../[n]. That form depends on the reader position left by the previous _HJA
                    // call, so nothing else may move _jsonReader inside this loop.
                    string path = "[1]";
                    while (_jsonReader._HJA(path)) {
                      // The stored path is one-based from the entry count: the first item gets
                      // /json/value/[1]/ and the second /json/value/[2]/. FindEntryForXPath maps
                      // these numbers back to list positions.
                      ResourceItem item =
                          new ResourceItem(_jsonReader._4kb, position, _jsonReader._XpE(), "/json/value/[" + (_entries._zNE() + 1) + "]/", metadataLevel, context, _resourcePath);
                      _entries.Add(item);
                      NotifyEntry(item);
                      path = "../[" + (++position) + "]";
                    }
                  } else if (EqualsIgnoreCase("@odata.nextLink", name)) {
                    string link = _jsonReader._2Wd();
                    // Only the token after $skiptoken= is kept, not the whole link, and
                    // ExecuteQuery appends it again as a query option. For the link
                    // Orders?$skiptoken=5 the marker starts at 7, so _hyB gets 18 and the link
                    // length 19. A nextLink without the marker leaves _nextLink as it was.
                    int tokenStart = link.IndexOf("$skiptoken=", StringComparison.Ordinal);
                    if (tokenStart >= 0) {
                      tokenStart += "$skiptoken=".Length;
                      _nextLink = StringUtil._hyB(link, tokenStart, link.Length);
                    }
                  }
                }
              }

              // Runs even when the value member held no items. In that case GetCurrentEntry yields
              // _emptyEntry, and the resource path is taken from it.
              SelectEntry(0);
            } else {
              _entries.Clear();
              _jsonReader._LLD("/json");
              // A single entity is stored under the path /json/ with position 1.
              ResourceItem single =
                  new ResourceItem(_jsonReader._gYE, 1, _jsonReader._XpE(), "/json/", metadataLevel, context, _resourcePath);

              // A present, non-empty @odata.etag is copied to the item, so later updates and
              // deletes can send it as If-Match.
              if (_jsonReader._HJA("/json/@odata.etag")) {
                string etag = _jsonReader._2Wd();
                if (!IsNullOrEmpty(etag)) {
                  single._flc(etag);
                }
              }

              _entries.Add(single);
              NotifyEntry(single);
              SelectEntry(0);
            }

        } else if (_jsonReader._HJA("/json/error")) {
          // Builds Code: X, Message: Y and drops the separator when either part is missing.
          // SendAndParse only parses a body when the send raised no EngineException, so this path
          // handles error documents returned without one.
          string message = "";
          if (_jsonReader._HJA("/json/error/code")) {
            message = message + "Code: " + _jsonReader._2Wd();
          }

          if (_jsonReader._HJA("/json/error/message") && !IsNullOrEmpty(_jsonReader._2Wd())) {
            if (!IsNullOrEmpty(message)) {
              message += ", ";
            }
            message = message + "Message: " + _jsonReader._2Wd();
          }

          throw new EngineException(ErrorServerResponse, message);
        }
    }


    /// <summary>
    /// Dispatches on the root element name, compared case-insensitively. An edmx root goes to
    /// ParseMetadata, feed and entry roots replace _entries, an error root is raised as
    /// ErrorServerResponse, and any other root changes nothing.
    /// </summary>
    private void ParseXmlResponse(string xml) {
      _xmlReader._u6b();
      _xmlReader._7cd(false);
      _xmlReader._eBA(true);
      _xmlReader._H5e(xml);

      _xmlReader._2qd("/");
      string rootName = _xmlReader._vwD();

      if (EqualsIgnoreCase(rootName, "edmx")) {
        ParseMetadata();
      } else if (EqualsIgnoreCase(rootName, "feed")) {
        _entries.Clear();
        _xmlReader._2qd("/feed");
        _context._UaB(_xmlReader._hcB);
        XmlNode node = _xmlReader._hcB._rbD();
        // position counts every child of the feed, not only entry elements. In a feed whose
        // children are title, link, entry, the entry gets position 2, while its path index is the
        // one-based entry count, here 1.
        for (int position = 0; node != null; node = node._rVB(), position++) {
          if (EqualsIgnoreCase("entry", node._GnA())) {
            ResourceItem entry = new ResourceItem(node,
                                       _xmlReader._hcB, position, "", "/feed/entry[" + (_entries._zNE() + 1) + "]");
            _entries.Add(entry);
            NotifyEntry(entry);
          } else if ((EqualsIgnoreCase("link", node._GnA())) && node._eGc("rel", "next")) {
            for (int i = 0; i < node._35e._zNE(); i++) {
              AtomLink attribute = (AtomLink)node._35e._ikd(i);
              if (EqualsIgnoreCase(attribute._bAE(), "href")) {
                string href = attribute._2bc();
                int tokenStart = href.IndexOf("$skiptoken=", StringComparison.Ordinal);
                if (tokenStart < 0) {
                  // Not a next link
                  break;
                }
                tokenStart += "$skiptoken=".Length;
                _nextLink = StringUtil._hyB(href, tokenStart, href.Length);
                break;
              }
            }
          } else if (EqualsIgnoreCase("count", node._GnA())) {
            // A count that fails to parse sets _totalCount to 0 instead of aborting the feed.
            try {
              _xmlReader.SelectXPath("/feed/count");
              _totalCount = StringUtil._Wle(_xmlReader._qtA());
            } catch (Exception) {
              _totalCount = 0;
            }
            // Puts the reader back on /feed after the count lookup moved it; the sibling walk
            // itself goes through the XmlNode references.
            _xmlReader.SelectXPath("/feed");
          }
        }

        SelectEntry(0);
      } else if (EqualsIgnoreCase(rootName, "entry")) {
        _entries.Clear();
        _xmlReader._2qd("/entry");
        ResourceItem single = new ResourceItem(_xmlReader._hcB, _xmlReader._hcB, 0, "", "/entry");
        // The etag comes first from _Bye with etag. When that is empty, it falls back to the
        // response header found by GetResponseETag.
        string etag = _xmlReader._Bye("etag");

        if (IsNullOrEmpty(etag)) {
          etag = GetResponseETag();
        }

        if (!IsNullOrEmpty(etag)) {
          single._flc(etag);
        }

        _entries.Add(single);
        NotifyEntry(single);
        SelectEntry(0);
      } else if (EqualsIgnoreCase(rootName, "error")) {
        string message = "";
        if (_xmlReader._dMC("/error/code") && !IsNullOrEmpty(_xmlReader._qtA())) {
          message = message + "Code: " + _xmlReader._qtA();
        }

        if (_xmlReader._dMC("/error/message") && !IsNullOrEmpty(_xmlReader._qtA())) {
          if (!IsNullOrEmpty(message)) {
            message += ", ";
          }
          message = message + "Message: " + _xmlReader._qtA();
        }

        throw new EngineException(ErrorServerResponse, message);
      }
    }


    /// <summary>
    /// Scans the response header list _Woe for the first key equal to etag, ignoring case, and
    /// returns its value. Returns an empty string when no such header exists.
    /// </summary>
    private string GetResponseETag() {
        for (int i = 0; i < _Woe._zNE(); i++) {
            KeyValueText header = (KeyValueText)_Woe._dCD(i);
            if (EqualsIgnoreCase(header.GetKey(), "etag")) {
                return header.GetValue();
            }
        }

        return "";
    }


    /// <summary>
    /// Returns 2 only when the namespace is the OASIS edmx one and Version is exactly 4.0. Every
    /// other pair, including a 4.01 version, yields 1, which turns on the association handling in
    /// ParseMetadata.
    /// </summary>
    private static int DetectSchemaVersion(string edmxNamespace, string version) {
      if (edmxNamespace.Equals("http://docs.oasis-open.org/odata/ns/edmx") && version.Equals("4.0")) {
        return 2;
      }
      else {
        return 1;
      }
    }


    /// <summary>
    /// Rebuilds the schema lists from the edmx document already loaded in _xmlReader and resets
    /// every schema cursor to 0. Schema elements are visited by one-based index until _YZD rejects
    /// the next one, and each child is dispatched on its element name. Entity sets are announced
    /// through NotifyEntitySet as they are read. The closing SetEntitySetIndex(0) selects the first
    /// set and throws ErrorIndexOutOfBounds when the metadata declares none.
    /// </summary>
    private void ParseMetadata() {
      _entitySets.Clear();
      _entityTypes.Clear();
      _complexTypes.Clear();

      // Associations live only for this call and are used to resolve navigation properties below.
      ObjectList associations = new ObjectList();
      _entitySetIndex = _propertyIndex = _complexTypeIndex = _navigationIndex = _complexPropertyIndex = 0;

      _xmlReader._2qd("/Edmx");
      int schemaVersion = DetectSchemaVersion(_xmlReader._LHB(), _xmlReader._Bye("Version"));

      _xmlReader._2qd("/Edmx/DataServices");
      for (int schemaIndex = 1; _xmlReader._YZD("/Edmx/DataServices/Schema[" + schemaIndex + "]"); schemaIndex++) {
        string schemaNamespace = _xmlReader._Bye("Namespace");
        int childCount = _xmlReader._kHD();
        for (int childIndex = 1; childIndex <= childCount; childIndex++) {

          string childPath = "/Edmx/DataServices/Schema[" + schemaIndex + "]/[" + childIndex + "]";
          _xmlReader._2qd(childPath);

          if (EqualsIgnoreCase(_xmlReader._vwD(), "EntityContainer")) {
            for (int setIndex = 1; _xmlReader._YZD(childPath + "/EntitySet[" + setIndex + "]"); setIndex++) {
              // The constructors receive _xmlReader itself, so they read from wherever the
              // preceding _YZD or _2qd call left it. Moving the reader between those calls and the
              // constructor would feed them a different element.
              EntitySetInfo entitySet =
                  new EntitySetInfo(
                      schemaNamespace, _xmlReader, schemaVersion);
              NotifyEntitySet(entitySet._KSe());
              _entitySets.Add(entitySet);
            }
          } else if (EqualsIgnoreCase(_xmlReader._vwD(), "EntityType")) {
            _entityTypes.Add(new EntityTypeInfo(schemaNamespace,
                      _xmlReader, schemaVersion));
          } else if (EqualsIgnoreCase(_xmlReader._vwD(), "ComplexType")) {
            _complexTypes.Add(new ComplexTypeInfo(schemaNamespace,
                  _xmlReader, schemaVersion));
          } else if ((schemaVersion < 2) && (EqualsIgnoreCase(_xmlReader._vwD(), "Association"))) {
              associations.Add(new AssociationInfo(schemaNamespace,
                      _xmlReader));
            }
        }
      }

      //Set Navigation Property for OData Version 3.0
      if (schemaVersion < 2) {
        // In the older schema form, each navigation property names its association by qualified
        // name and its two ends by role. All three must resolve, or ErrorEntityNotFound is thrown
        // with the lists filled but SetEntitySetIndex not yet called.
        for (int typeIndex = 0; typeIndex < _entityTypes._zNE(); typeIndex++) {
          EntityTypeInfo entityType =
              (EntityTypeInfo)_entityTypes._ikd(typeIndex);
          for (int navIndex = 0; navIndex < entityType._pOb()._zNE(); navIndex++) {
            NavigationProperty navigation =
                (NavigationProperty)entityType._pOb()._ikd(navIndex);
            int associationIndex =
                FindByName(associations, navigation._a1e(),
                  true);
            if (associationIndex < 0) {
              throw new EngineException(ErrorEntityNotFound, "Cannot find relationship: " + navigation._a1e() + ".");
            }

            AssociationInfo association =
                (AssociationInfo)associations._ikd(associationIndex);
            navigation._MYE(association._hDb());
            navigation._2je(association._gbE());

            AssociationEnd fromEnd = association._yAf(navigation._7xC());
            if (fromEnd == null) {
              throw new EngineException(ErrorEntityNotFound,
                            "Cannot find from role: " + navigation._7xC() + ".");
            }

            navigation._Gef(fromEnd._hDb());
            navigation._We(fromEnd._Wpc());
            navigation._9g(fromEnd._R4d());
            navigation._ADC(fromEnd._gbE());
            // A nonzero value from the from end is passed to _m1D, and a nonzero value from the to
            // end is passed after it. When both ends are nonzero, _m1D receives the to end's value
            // last.
            if (fromEnd._11c() != 0) {
              navigation._m1D(fromEnd._11c());
            }

            AssociationEnd toEnd =
                association._yAf(navigation._zc());
            if (toEnd == null) {
                throw new EngineException(ErrorEntityNotFound,
                            "Cannot find to role: " + navigation._zc() + ".");
            }

            navigation._u7B(toEnd._hDb());
            navigation._k7(toEnd._Wpc());
            navigation._zCC(toEnd._R4d());
            navigation._NIE(toEnd._gbE());
            if (toEnd._11c() != 0) {
              navigation._m1D(toEnd._11c());
            }
          }
        }
      }

      SetEntitySetIndex(0);
    }


    /// <summary>
    /// Returns the zero-based index of the first item whose name matches case-insensitively, or -1
    /// for an empty name or no match. With qualified set, the compared text is _bgC(), a dot and
    /// _KSe(): an item with _bgC() Model and _KSe() Order matches model.ORDER but not Order.
    /// </summary>
    private int FindByName(ObjectList items, string name, bool qualified) {
        if (IsNullOrEmpty(name)) {
            return -1;
        }
        for (int i = 0; i < items._zNE(); i++) {
            NamedSchemaItem item = (NamedSchemaItem)items._ikd(i);
            if (EqualsIgnoreCase(name,
                    (qualified
                     ? item._bgC() + "."
                     : "") + item._KSe())) {
                return i;
            }
        }
        return -1;
    }


    /// <summary>
    /// Picks the entry that an absolute path refers to, using the one-based index in entry[n] or
    /// /json/value/[n]. Matching uses a lower-cased copy, and the index text ends at the first ]/
    /// in the whole path. For /feed/entry[3]/content the marker is at 6 and the index text runs
    /// from 12 to 13, giving _entries[2]. For /json/value/[2]/name it runs from 13 to 14 and gives
    /// _entries[1]. A non-numeric or out-of-range index, or a marker with no following ]/, yields
    /// null.
    /// </summary>
    private ResourceItem FindEntryForXPath(string xpath) {
        if (IsNullOrEmpty(xpath)) {
            return null;
        }

        xpath = xpath.ToLower(System.Globalization.CultureInfo.InvariantCulture);

        int start = 0;
        bool isJson = false;

        start = xpath.IndexOf("entry[", StringComparison.Ordinal);
        if (start < 0) {
            start = xpath.IndexOf("/json/value/[", StringComparison.Ordinal);
            isJson = true;
        } else {
            isJson = false;
        }

        if (start >= 0) {
            int end = xpath.IndexOf("]/", StringComparison.Ordinal);
            if (end != -1) {
                string indexText;
                if (isJson) {
                    indexText = StringUtil._hyB(xpath, start + 13, end);
                } else {
                    indexText = StringUtil._hyB(xpath, start + 6, end);
                }

                int index = 0;
                try {
                    index = int.Parse(indexText);
                } catch (Exception) {
                    return null;
                }

                // JSON and XML indexes are both taken as one-based, for example
                // entry[1] maps to entries[0].
                if (isJson && index > 0 && index <= GetEntryCount()) {
                    return (ResourceItem)_entries._ikd(index - 1);
                } else if (!isJson && index > 0 && index <= GetEntryCount()) {
                    return (ResourceItem)_entries._ikd(index - 1);
                }

                return null;
            }
        } else {
            // A path naming entry/ or json/ without an index means the first entry, or _emptyEntry
            // when none are loaded. A path not starting with / is taken relative to the current
            // entry, and any other absolute path yields null.
            if (xpath.IndexOf("entry/", StringComparison.Ordinal) >= 0 || xpath.IndexOf("json/", StringComparison.Ordinal) >= 0) {
                if (GetEntryCount() > 0) {
                    return (ResourceItem)_entries._ikd(0);
                }

                return _emptyEntry;

            } else {
                if (xpath[0] != '/') {
                    return GetCurrentEntry();
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Cuts a caller's path down to the part the given entry resolves itself. Unlike
    /// FindEntryForXPath, it matches its markers case-sensitively against the text as the caller
    /// passed it. When entry._VUb() is true, the leading entry or JSON prefix is removed: for
    /// /feed/entry[2]/content/properties/Name the ]/ is at 13, so the result starts at 15 with
    /// content/properties/Name. Otherwise the result starts at content/properties/ or properties/,
    /// and an empty string means nothing usable was found.
    /// </summary>
    private string GetRelativeXPath(string xpath, ResourceItem entry) {
      if (IsNullOrEmpty(xpath)) {
        return "";
      }

      int propertiesIndex, position;
      if (entry != null && entry._VUb()) {
        position = xpath.IndexOf("entry[", StringComparison.Ordinal);
        if (position >= 0) {
          return StringUtil._3VA(xpath, xpath.IndexOf("]/", position, StringComparison.Ordinal) +
                            2);
        }

        if (xpath.IndexOf("entry/", StringComparison.Ordinal) >= 0) {
          return StringUtil._3VA(xpath, 6);
        }
        if (xpath.IndexOf("json/value/[", StringComparison.Ordinal) >= 0) {
          // The search for ]/ starts at 12, just past the /json/value/ prefix when the path begins
          // with it.
          position = xpath.IndexOf("]/", 12, StringComparison.Ordinal);

          if (position < 0) {
            return "";
          }

          return StringUtil._3VA(xpath, position + 2);
        }

        if (xpath.IndexOf("json/", StringComparison.Ordinal) >= 0) {
          return StringUtil._3VA(xpath, 5);
        }
        return xpath;
      }

      propertiesIndex = xpath.IndexOf("properties/", StringComparison.Ordinal);
      if (propertiesIndex >= 0) {
        if (xpath.IndexOf("content/properties/", StringComparison.Ordinal) >= 0) {
          propertiesIndex = xpath.IndexOf("content/properties/", StringComparison.Ordinal);
        }

        return StringUtil._3VA(xpath, propertiesIndex);
      }

      // Without a properties/ segment, the entry's first link supplies a prefix up to and
      // including properties/ (its index plus 11 characters), and the rebuilt path is resolved
      // again. That second call ends in the properties/ branch above, so the recursion is only one
      // level deep.
      string linkPath = null;
      if (entry != null && entry._HDE()._zNE() != 0) {
        linkPath = ((ResourceLink)entry._HDE()._ikd(0))._Q3();
      }

      if (linkPath != null) {
        int linkPropertiesIndex = linkPath.IndexOf("properties/", StringComparison.Ordinal);
        if (linkPropertiesIndex < 0) {
          return "";
        }
        xpath = StringUtil._hyB(linkPath, 0,
                   linkPropertiesIndex + 11) +
            xpath;
        return GetRelativeXPath(xpath, entry);
      }

      return "";
    }


    /// <summary>
    /// Maps a version string from the server onto _activeVersion. A 4.0 prefix gives 2, 3.0 gives
    /// 1, the _Txe or _fdf prefixes give 0, and auto gives 3. An unrecognised value keeps the
    /// current setting. _dataVersion is left alone, so SetDataVersion or ResetState brings back the
    /// configured value. A log line is written only when the mapped value differs.
    /// </summary>
    private void ApplyServerVersion(string version) {
      if (!StringUtil._DRA(version)) {
        int detected = _activeVersion;

        if (version.StartsWith("4.0", StringComparison.Ordinal)) {
          detected = 2;
        } else if (version.StartsWith("3.0", StringComparison.Ordinal)) {
          detected = 1;
        } else if (version.StartsWith(_Txe, StringComparison.Ordinal)) {
          detected = 0;
        } else if (version.StartsWith(_fdf, StringComparison.Ordinal)) {
          detected = 0;
        } else if (StringUtil._YKe(version, "auto")) {
          detected = 3;
        }

        if (detected != _activeVersion) {
          OnLog(1, "Changing OData Version to " + version, _ZiA);
          _activeVersion = detected;
        }
      }
    }


    /// <summary>
    /// Chooses the Accept value from _activeVersion and _requestFormat. Below 2, or with format 1,
    /// it asks for Atom or XML. Version 2 with format 0 asks for JSON with full metadata, and
    /// version 3 with format 0 asks for verbose JSON. Version 2 or 3 with any other format sets
    /// nothing.
    /// </summary>
    private void SetAcceptHeader() {
      if (_activeVersion < 2 || _requestFormat == 1) {
        _Dqb("application/atom+xml,application/atomsvc+xml,application/xml");
        return;
      }

      if (_activeVersion == 2 && _requestFormat == 0) {
        _Dqb("application/json;odata.metadata=full");
        return;
      }

      if (_requestFormat == 0) {
        _Dqb("application/json;odata=verbose");
        return;
      }
    }


    /// <summary>
    /// Adds the version headers that match _activeVersion unless the caller already supplied them.
    /// The auto value 3 falls to the default branch, which sends both the 4.0 and the 3.0 maximum
    /// header.
    /// </summary>
    private void SetVersionHeaders() {
      switch (_activeVersion) {
        case 2:
          AddHeaderIfMissing("OData-MaxVersion", "4.0");
          break;
        case 1:
          AddHeaderIfMissing("MinDataServiceVersion", "3.0");
          AddHeaderIfMissing("MaxDataServiceVersion", "3.0");
          break;
        case 0:
          AddHeaderIfMissing("MinDataServiceVersion", _Txe);
          AddHeaderIfMissing("MaxDataServiceVersion", _Txe);
          break;
        default:
          AddHeaderIfMissing("OData-MaxVersion", "4.0");
          AddHeaderIfMissing("MaxDataServiceVersion", "3.0");
          break;
      }
    }


    /// <summary>
    /// Prepends the header to the per-request header list of the base class. SendAndParse clears
    /// that list after every send, so these headers are rebuilt for each request.
    /// </summary>
    private void AddHeaderIfMissing(string name, string value) {
      if (!HasHeader(name)) {
        string headers = name + ": " + value + _yNb + base.GetHeaders();
        base.SetHeaders(headers);
      }
    }


    /// <summary>
    /// JSON bodies are used only with version 2 and request format 0; every other combination, auto
    /// included, writes Atom XML.
    /// </summary>
    private bool UseJson() {
      return _activeVersion == 2 && _requestFormat == 0;
    }

  }
}
