/*
 * Builds a DocumentNode schema tree from an XSD held in an ElementTree. The read methods parse the
 * input, and FindRootElement locates the transaction root either by the configured root element
 * name or through the EDI schemaInfo annotation, which also supplies version and document type.
 * ReadChildren then walks that element's complexType/sequence. Children whose name contains the
 * loop tag become CompositeSpec loops read recursively; the rest become SegmentNode segments,
 * whose fields are resolved by ref, by named type or inline into CompositeNode or
 * ElementDefinition nodes, with rules taken from recordInfo annotations. Every XPath selection
 * moves the shared _tree cursor, so each result is read with GetCurrentNode before the next
 * selection.
 */
using System;

namespace Ibe200.Database
{
  /// <summary>
  /// Builds a document schema tree from an XSD schema.
  /// </summary>
  internal class XsdSchemaReader: CloneableBase
  {
    private const string NameAttribute = "name";
    private const string RefAttribute = "ref";
    private const string BaseAttribute = "base";
    private const string TypeAttribute = "type";
    private const string ValueAttribute = "value";
    private const string NotesAttribute = "notes";

    /// <summary>
    /// These paths are relative to an element node: SequencePath leads to the child elements of a
    /// segment, loop or field, and the two info paths hold the notes read by GetNotes.
    /// </summary>
    private const string SequencePath = "complexType/sequence";
    private const string RecordInfoPath = "annotation/appinfo/recordInfo";
    private const string FieldInfoPath = "annotation/appinfo/fieldInfo";
    private const string ElementTag = "element";
    private const string MinOccursAttribute = "minOccurs";
    private const string MaxOccursAttribute = "maxOccurs";

    /** condition designators */
    private const string X12Paired = "X12ConditionDesignatorX_Paired";
    /// <summary>
    /// X12 designators are matched by exact equality in ParseConditionType and map to codes 2, 3,
    /// 1, 5 and 6 in declaration order.
    /// </summary>
    private const string X12Required = "X12ConditionDesignatorX_Required";
    private const string X12Exclusion = "X12ConditionDesignatorX_Exclusion";
    private const string X12Conditional = "X12ConditionDesignatorX_Conditional";
    private const string X12ListConditional = "X12ConditionDesignatorX_ListConditional";

    /// <summary>
    /// EDIFACT dependency notes are matched as prefixes, so a name that starts with one of these
    /// and has more text after it still maps to its digit, 1 to 7.
    /// </summary>
    private const string EdifactD1 = "EFACT_DependencyNote_D1";
    private const string EdifactD2 = "EFACT_DependencyNote_D2";
    private const string EdifactD3 = "EFACT_DependencyNote_D3";
    private const string EdifactD4 = "EFACT_DependencyNote_D4";
    private const string EdifactD5 = "EFACT_DependencyNote_D5";
    private const string EdifactD6 = "EFACT_DependencyNote_D6";
    private const string EdifactD7 = "EFACT_DependencyNote_D7";

    /// <summary>
    /// Names that contain this text anywhere, compared case-sensitively, are read as loops instead
    /// of segments.
    /// </summary>
    private string _loopTag = "Loop";
    public String GetLoopTag() {
      return _loopTag;
    }
    public void SetLoopTag( String omE) {
      _loopTag = omE;
    }
    /// <summary>
    /// When empty, FindRootElement finds the root through the schemaInfo annotation; otherwise it
    /// selects the global element of this name directly and leaves version and doc type unset.
    /// </summary>
    private string _rootElementName = ""; //optional, for EDIFACT.
    public String GetRootElementName() {
      return _rootElementName;
    }
    public void SetRootElementName( String omE)
    {
      _rootElementName = omE;
    }
    /// <summary>
    /// Parsed schema shared by all read methods; SelectXPath and TrySelectXPath move its current
    /// node, which GetCurrentNode then returns.
    /// </summary>
    private ElementTree _tree;

    public DocumentNode ReadFromString( string sPythonFile )
    {
        DocumentNode xmlStandard = new DocumentNode();
        // Each read replaces the tree, so the reader holds only the most recently parsed schema.
        _tree = new ElementTree(null, new object());
        _tree.SetBuildTree(true);
        _tree.ParseFile(sPythonFile);

        // FindRootElement takes the document node because in annotation mode it also fills in
        // version and doc type; the document name is then the root element's name attribute.
        XmlNode omElement = FindRootElement(xmlStandard);

        xmlStandard.SetName(GetAttributeValue(omElement, NameAttribute));
        ReadChildren(xmlStandard, omElement);

        return xmlStandard;
    }

    /// <summary>
    /// Same steps as ReadFromString, with the schema parsed from a stream.
    /// </summary>
    public DocumentNode ReadFromStream(Core.StreamHelper message) {
      _tree = new ElementTree(null, new object());
      _tree.SetBuildTree(true);
      _tree.ParseStream(message);

      DocumentNode xmlStandard = new DocumentNode();
      XmlNode omElement = FindRootElement(xmlStandard);

      xmlStandard.SetName(GetAttributeValue(omElement, NameAttribute));
      ReadChildren(xmlStandard, omElement);
      return xmlStandard;
    }

  private void ReadChildren(SchemaNode2 omParentComponent, XmlNode omSegment)
  {
    XmlNode omSegment2 = omSegment;
    // An element node is first narrowed to its complexType/sequence; any other node is taken to be
    // the sequence already. A complexType built with all or choice has no sequence, so SelectChild
    // gives null and error 1099 is thrown.
    if (omSegment2.GetName().Equals(ElementTag)) {
      omSegment = omSegment2.SelectChild(SequencePath); //May be an "all" or some other tag.
    }
    if (omSegment == null) {
      throw new EngineException( 1099, "Complex Types with xs:all or xs:choice are not supported at this time.");
    }

    for (XmlNode omSegElement = omSegment.GetFirstChild();
      omSegElement != null;
      omSegElement = omSegElement.GetNextSibling()
    ) {
      // Only element children count, so annotations and other nodes in the sequence are skipped;
      // each element is either a ref to a global element or a local declaration.
      if (omSegElement.GetName().Equals(ElementTag)) {
        if (GetAttributeValue(omSegElement, RefAttribute) != null) {
          ReadReference(omParentComponent, omSegElement);
        }
        else {
          ReadElement(omParentComponent, omSegElement);
        }
      }
    }
  }

  private void ReadReference(SchemaNode2 omParentComponent, XmlNode omElement)
  {
    // The global element is read in full and attached to the parent first. Its bounds are then
    // replaced by those on the referencing element (1 when absent), and its notes only when the
    // reference carries non-empty notes.
    string omName = GetAttributeValue(omElement, RefAttribute);
    string xpath = "/schema/element[@name='" + omName + "']";
    _tree.SelectXPath(xpath);
    XmlNode omElement2 = _tree.GetCurrentNode();

    SchemaNode2 omComponent = ReadElement(omParentComponent, omElement2);
    omComponent.SetMinOccurs(GetMinOccurs(omElement));
    omComponent.SetMaxOccurs(GetMaxOccurs(omElement));

    string sSpec = GetNotes(omElement);

    if (!StringUtil.IsNullOrEmpty(sSpec)) {
      omComponent.SetDescription(sSpec);
    }
  }

  //A name containing the loop tag makes a loop, any other name a segment.
  private SchemaNode2 ReadElement(SchemaNode2 omParentComponent, XmlNode omElement)
  {
    string omName = GetAttributeValue(omElement, NameAttribute);

    if (IsLoop(omName)) { //Loop
      return ReadLoop(omParentComponent, omElement);
    }

    SegmentNode omSegment = ReadSegment(omParentComponent, omElement);

    // Segments get a second name cut at the first underscore, so REF_2 gives REF.
    omSegment.SetName2(StripSuffix(omSegment.GetName()));

    return omSegment;
  }

  /// <summary>
  /// Adds a new loop to the parent and reads its children.
  /// </summary>
  /// <returns></returns>
  private SchemaNode2 ReadLoop(SchemaNode2 omParentComponent, XmlNode omSegment)
  {
    CompositeSpec omLoop = new CompositeSpec();
    omLoop.SetName(GetAttributeValue(omSegment, NameAttribute));
    omLoop.SetMinOccurs(GetMinOccurs(omSegment));
    omLoop.SetMaxOccurs(GetMaxOccurs(omSegment));

    omLoop.SetDescription(GetNotes(omSegment));

    // Children are read into the loop before the loop is added, so the parent receives a complete
    // loop and its children stay in document order.
    ReadChildren(omLoop, omSegment);

    omParentComponent.AddChild(omLoop);

    return omLoop;
  }

  /// <summary>
  /// Return a new segment component.
  /// </summary>
  /// <returns></returns>
  private SegmentNode ReadSegment(SchemaNode2 omParentComponent, XmlNode omElement)
  {
    SegmentNode omSegment = new SegmentNode();
    omSegment.SetName(GetAttributeValue(omElement, NameAttribute));
    omSegment.SetMinOccurs(GetMinOccurs(omElement));
    omSegment.SetMaxOccurs(GetMaxOccurs(omElement));
    omSegment.SetDescription(GetNotes(omElement));

    //Get the structure from the appName->type/complexType->name->sequence->element elements.
    for (XmlNode omSegElement = omElement.SelectChild(SequencePath).GetFirstChild();
      omSegElement != null;
      omSegElement = omSegElement.GetNextSibling()
    ) {
      // Each element child of the segment's complexType/sequence becomes one field, in order,
      // through the ref, type or inline rules of ReadField.
      if (omSegElement.GetName().Equals(ElementTag)) {
        omSegment.AddElement(ReadField(omSegElement));
      }
    }

    // Rules come from the segment's recordInfo annotation; a segment without one gets none.
    ReadSegmentRules(omSegment, omElement);

    omParentComponent.AddChild(omSegment);

    return omSegment;
  }

  private void ReadSegmentRules(SegmentNode omSegment, XmlNode omElement)
  {
    XmlNode omSegment2 = FindRecordInfo(omElement);
    if (omSegment2 == null) {
      return;
    }

    for (XmlNode omElement3 = omSegment2.GetFirstChild();
      omElement3 != null;
      omElement3 = omElement3.GetNextSibling()
    ) {
      // Only children named Rule are read; other recordInfo children are skipped.
      if (omElement3.GetName().Equals("Rule")) {
        omSegment.AddRule(ReadRule(omElement3));
      }
    }
  }

  private XmlNode FindRecordInfo(XmlNode omChild)
  {
    // Callers treat a null result as meaning there are no rules to read.
    EdiPathStep omXPath = new EdiPathStep("annotation/appInfo/recordInfo", "/");
    return omChild.SelectNode(omXPath);
  }

  private ElementEventHandler ReadRule(XmlNode omElement)
  {
    ElementEventHandler omRule = new ElementEventHandler();
    string omName = GetAttributeValue(omElement, "subjects");
    // The rule type comes from the subjects attribute, and the qualifier attribute becomes the
    // first subject, ahead of the Subject children's names in document order.
    omRule.SetType(ParseConditionType(omName));
    omRule.AddSubject(GetAttributeValue(omElement, "qualifier"));
    for (XmlNode omElement2 = omElement.GetFirstChild();
      omElement2 != null;
      omElement2 = omElement2.GetNextSibling()
    ) {
      if (omElement2.GetName().Equals("Subject")) {
        omRule.AddSubject(GetAttributeValue(omElement2, NameAttribute));
      }
    }
    return omRule;
  }

  private int ParseConditionType(string omCompare)
  {
    // X12 names must match exactly, while EDIFACT names match by prefix, so
    // EFACT_DependencyNote_D3 with any suffix gives 3. Codes overlap between the standards, with 1
    // for both X12 exclusion and D1; an unknown name gives 0.
    if (X12Paired.Equals(omCompare)) {
      return 2;
    }
    if (X12Required.Equals(omCompare)) {
      return 3;
    }
    if (X12Exclusion.Equals(omCompare)) {
      return 1;
    }
    if (X12Conditional.Equals(omCompare)) {
      return 5;
    }
    if (X12ListConditional.Equals(omCompare)) {
      return 6;
    }

    if (omCompare.StartsWith(EdifactD1, System.StringComparison.Ordinal)) {
      return 1;
    }
    if (omCompare.StartsWith(EdifactD2, System.StringComparison.Ordinal)) {
      return 2;
    }
    if (omCompare.StartsWith(EdifactD3, System.StringComparison.Ordinal)) {
      return 3;
    }
    if (omCompare.StartsWith(EdifactD4, System.StringComparison.Ordinal)) {
      return 4;
    }
    if (omCompare.StartsWith(EdifactD5, System.StringComparison.Ordinal)) {
      return 5;
    }
    if (omCompare.StartsWith(EdifactD6, System.StringComparison.Ordinal)) {
      return 6;
    }
    if (omCompare.StartsWith(EdifactD7, System.StringComparison.Ordinal)) {
      return 7;
    }
    return 0;

  }

  /// <summary>
  /// Reads a field given by reference, by type or inline.
  /// </summary>
  /// <returns></returns>
  private SchemaNode3 ReadField(XmlNode omChildType)
  {

    // When an element carries more than one form, ref wins over type and type wins over an inline
    // definition.
    if (GetAttributeValue(omChildType, RefAttribute) != null) {
      return ReadReferencedField(omChildType);
    }
    if (GetAttributeValue(omChildType, TypeAttribute) != null) {
      return ReadTypedField(omChildType);
    }
    return ReadInlineField(omChildType);
  }

  /// <summary>
  /// An element with a named type. Return a new field built from the global complexType or simpleType.
  /// </summary>
  /// <returns></returns>
  private SchemaNode3 ReadTypedField(XmlNode omElement)
  {
    string omRefName = GetAttributeValue(omElement, TypeAttribute);

    SchemaNode3 omField = null;

    // A global complexType with the type name is tried first with TrySelectXPath. Only when none
    // exists is the simpleType selected; its data type is then taken from the type name,
    // overwriting the one ReadSimpleField derived from the restriction base.
    var xpath = "/schema/complexType[@name='" + omRefName + "']";
    if (_tree.TrySelectXPath(xpath)) {
      omField = ReadComposite(_tree.GetCurrentNode());
      ReadCompositeRules((CompositeNode)omField, omElement);
    }
    else {
      xpath = "/schema/simpleType[@name='" + omRefName + "']";
      _tree.SelectXPath(xpath);
      XmlNode omSimpleSchema = _tree.GetCurrentNode();
      // No annotation is passed, so named simple types do not use the STD_Info data type fallback.
      ElementDefinition omSimpleField = ReadSimpleField(omSimpleSchema, null);
      omSimpleField.SetDataType(GetDataType(omRefName));
      omField = omSimpleField;
    }

    // Name and bounds come from the referring element and replace those taken from the type node;
    // notes replace the description only when non-empty.
    omField.SetName(GetAttributeValue(omElement, NameAttribute));
    omField.SetMinOccurs(GetMinOccurs(omElement));
    omField.SetMaxOccurs(GetMaxOccurs(omElement));
    string sSpec = GetNotes(omElement);
    if (!StringUtil.IsNullOrEmpty(sSpec)) {
      omField.SetDescription(sSpec);
    }

    return omField;
  }

  /// <summary>
  /// An element with an inline complexType or simpleType.
  /// </summary>
  /// <returns></returns>
  private SchemaNode3 ReadInlineField(XmlNode omElement)
  {
    SchemaNode3 omField = null;

    XmlNode omSchema = omElement.SelectChild("complexType");
    if (omSchema != null) {
      omField = ReadComposite(omSchema);
      ReadCompositeRules((CompositeNode)omField, omElement);
    }
    else {
      // The element's own annotation is passed, so a simple field whose base gives no data type
      // can fall back to STD_Info.
      omField = ReadSimpleField(omElement.SelectChild("simpleType"), omElement.SelectChild("annotation"));
    }

    omField.SetName(GetAttributeValue(omElement, NameAttribute));
    omField.SetMinOccurs(GetMinOccurs(omElement));
    omField.SetMaxOccurs(GetMaxOccurs(omElement));
    // Unlike the typed case, the description is set even when the notes are empty.
    omField.SetDescription(GetNotes(omElement));

    return omField;
  }

  private SchemaNode3 ReadReferencedField(XmlNode omElement)
  {
    string omRefName = GetAttributeValue(omElement, RefAttribute);

    string xpath = "/schema/element[@name='" + omRefName + "']";
    _tree.SelectXPath(xpath);
    // The global element node is captured before ReadField runs, because the recursive read may
    // make further selections that move the cursor.
    XmlNode omGlobalElement = _tree.GetCurrentNode();
    // ReadField resolves the global element by its own ref, type or inline form and names the
    // field after it; only the bounds and non-empty notes come from the referencing element.
    SchemaNode3 omField = ReadField(omGlobalElement);
    omField.SetMinOccurs(GetMinOccurs(omElement));
    omField.SetMaxOccurs(GetMaxOccurs(omElement));
    string sSpec = GetNotes(omElement);
    if (!StringUtil.IsNullOrEmpty(sSpec)) {
      omField.SetDescription(sSpec);
    }

    return omField;
  }

  /// <summary>
  /// Return a new composite built from a complexType.
  /// </summary>
  /// <returns></returns>
  private CompositeNode ReadComposite(XmlNode omParentElement)
  {
    CompositeNode omComposite = new CompositeNode();
    // Name and bounds are read from the complexType node itself; both callers then overwrite them
    // with the element's values.
    omComposite.SetName(GetAttributeValue(omParentElement, NameAttribute));
    omComposite.SetMinOccurs(GetMinOccurs(omParentElement));
    omComposite.SetMaxOccurs(GetMaxOccurs(omParentElement));

    //Get the structure from the complexType->name->sequence->element element.
    XmlNode omChildElement = omParentElement.SelectChild("sequence");
    // A complexType without a sequence yields a composite with no children; nested elements go
    // through ReadField, so composites can contain composites.
    if (omChildElement != null) {
      for (XmlNode omElement = omChildElement.GetFirstChild();
        omElement != null;
        omElement = omElement.GetNextSibling()
      ) {
        if (omElement.GetName().Equals(ElementTag)) {
          omComposite.AddChild(ReadField(omElement));
        }
      }
    }
    return omComposite;
  }

  private void ReadCompositeRules(CompositeNode omField, XmlNode omSegment)
  {
    XmlNode omSegment2 = FindRecordInfo(omSegment);
    if (omSegment2 == null) {
      return;
    }

    for (XmlNode omElement3 = omSegment2.GetFirstChild();
      omElement3 != null;
      omElement3 = omElement3.GetNextSibling()
    ) {
      if (omElement3.GetName().Equals("Rule")) {
        // Rules from the element's recordInfo are attached to the composite as handlers, in the
        // same way segments get theirs.
        omField.AddHandler(ReadRule(omElement3));
      }
    }
  }

  /// <summary>
  /// An element with a base and no complexType.
  /// </summary>
  /// <returns></returns>
  private ElementDefinition ReadSimpleField(XmlNode omRestriction, XmlNode omParent)
  {
    ElementDefinition omIntermediateField = new ElementDefinition();
    // omRestriction is the simpleType node; its restriction child supplies the length and
    // enumeration facets and the base type.
    XmlNode omIntermediateField2 = omRestriction.SelectChild("restriction");
    ReadRestrictions(omIntermediateField, omIntermediateField2);
    var criteria = GetAttributeValue(omIntermediateField2, BaseAttribute);
    int nDataType = GetDataType(criteria);
    // A base xs:string contains none of the upper-case markers GetDataType looks for and gives 0,
    // so the DataType attribute of annotation/appinfo/STD_Info is tried when an annotation was
    // passed.
    if (omParent != null) {
      if (nDataType == 0) {
        XmlNode omDataTypeElement = omParent.SelectChild("appinfo/STD_Info");
        if (omDataTypeElement != null) {
          criteria = GetAttributeValue(omDataTypeElement, "DataType");
          nDataType = GetDataType(criteria);
        }
      }
    }

    omIntermediateField.SetDataType(nDataType);

    // These bounds come from the simpleType node, so they default to 1 and 1; ReadTypedField and
    // ReadInlineField replace them with the element's bounds.
    omIntermediateField.SetMinOccurs(GetMinOccurs(omRestriction));
    omIntermediateField.SetMaxOccurs(GetMaxOccurs(omRestriction));
    return omIntermediateField;
  }

  private string GetNotes(XmlNode omElement)
  {
    // recordInfo notes take precedence over fieldInfo notes. A null node, or a node with neither
    // annotation, gives the empty string, while an info node without a notes attribute gives null.
    if (omElement != null) {
      //First, look for element annotation
      XmlNode omElement2 = omElement.SelectChild(RecordInfoPath);
      if (omElement2 != null) {
        return GetAttributeValue(omElement2, NotesAttribute);
      }

      omElement2 = omElement.SelectChild(FieldInfoPath);
      if (omElement2 != null) {
        return GetAttributeValue(omElement2, NotesAttribute);
      }
    }
    return "";
  }

  /// <summary>
  /// Reads the enumeration values and length limits of a restriction.
  /// </summary>
  /// <returns></returns>
  private void ReadRestrictions(ElementDefinition omIntermediateField, XmlNode VP_0ETYPE)
  {
    for (XmlNode omChild = VP_0ETYPE.GetFirstChild();
      omChild != null;
      omChild = omChild.GetNextSibling()
    ) {
      string types = omChild.GetName(); //restriction-, enumeration- etc.
      // Enumeration values are added in document order. minLength and maxLength go through
      // int.Parse, which throws on non-numeric text, and other facets are ignored.
      if (types.Equals("enumeration")) {
        omIntermediateField.AddEnumValue(GetAttributeValue(omChild, ValueAttribute));
      }
      else if (types.Equals("minLength")) {
        omIntermediateField.SetMinLength(int.Parse(GetAttributeValue(omChild, ValueAttribute)));
      }
      else if (types.Equals("maxLength")) {
        omIntermediateField.SetMaxLength(int.Parse(GetAttributeValue(omChild, ValueAttribute)));
      }
    }
  }

  /// <summary>
  /// Is this the name of a loop? Loop names contain the loop tag.
  /// </summary>
  /// <returns></returns>
  private bool IsLoop(string omCompareThis)
  {
    // Ordinal, case-sensitive substring test: with the default tag, N1Loop and LoopA are loops,
    // but n1loop is not.
    if (omCompareThis.IndexOf(_loopTag, System.StringComparison.Ordinal) >= 0) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Strips everything from the first underscore on.
  /// </summary>
  /// <returns></returns>
  private string StripSuffix(string omCompareThis)
  {
    int nIndex;
    nIndex = omCompareThis.IndexOf('_');
    // Index 0 is excluded, so a name starting with an underscore is kept whole instead of becoming
    // empty.
    if (nIndex > 0) {
      return StringUtil.Substring(omCompareThis, 0, nIndex);
    }
    return omCompareThis;
  }

  /// <summary>
  /// Reads minOccurs, 1 when missing.
  /// </summary>
  /// <returns></returns>
  private int GetMinOccurs(XmlNode omChild)
  {
    string omMin = GetAttributeValue(omChild, MinOccursAttribute);
    // A missing or empty attribute gives 1, the XSD default; any other value goes through
    // int.Parse and throws when it is not numeric.
    if (omMin == null || omMin.Length == 0) { //if it exists, but has no length.
      return 1;
    }
    return int.Parse(omMin);
  }

  /// <summary>
  /// Reads maxOccurs, 1 when missing and -1 when unbounded.
  /// </summary>
  /// <returns></returns>
  private int GetMaxOccurs(XmlNode omChild)
  {
    string omMax = GetAttributeValue(omChild, MaxOccursAttribute);
    if (omMax == null || omMax.Length == 0) { //if it exists, but has no length.
      return 1;
    }
    // maxOccurs unbounded gives -1, and maxOccurs 5 gives 5.
    if (omMax.Equals("unbounded")) {
      return -1;
    }
    return int.Parse(omMax);
  }

  /// <summary>
  /// Find the Element node. E.g. ST for x12, UNH for EDIFACT, and return its node pointer.
  /// </summary>
  /// <returns></returns>
  private XmlNode FindRootElement(DocumentNode omStandard)
  {
    string xpath = "";

    if (!StringUtil.AreEqual(_rootElementName, "")) {
      // Any exception from the selection becomes error 207, which points to the XsdRootElement
      // setting.
      try {
        xpath = "/schema/element[@name='" + _rootElementName + "']";
        _tree.SelectXPath(xpath);

      }
      catch (System.Exception) {
        throw new EngineException( 207, "Invalid XPath: " + xpath + ". Failed to find transaction set root element, try config 'XsdRootElement'");
      }

      return _tree.GetCurrentNode();
    }
    else {
      //Search the schema annotation for the EDI schema info.
      xpath = "/xs:schema/xs:annotation/xs:appinfo/schemaInfo[@standard='EDI']";
      try {
        // The attributes read next come from the schemaInfo node that this selection makes
        // current.
        _tree.SelectXPath(xpath);
      }
      catch (System.Exception) {
        throw new EngineException( 207, "Invalid XPath: " + xpath + ". Failed to find transaction set root element, try config 'XsdRootElement'");
      }
      //Now get the message details from the annotation.

      omStandard.SetVersion(_tree.GetAttribute("standards_version"));
      omStandard.SetDocType(_tree.GetAttribute("document_type"));
      string omRootElement = _tree.GetAttribute("root_reference");

      // When document_type is missing, it is cut from root_reference as the text after the version
      // and one separator, up to the next underscore. With version V1 and MSG_V1_ABC_X, the index
      // is 4, the substring ABC_X and the doc type ABC.
      if (omStandard.GetDocType() == null || omStandard.GetDocType().Length == 0) {
        //EDIFACT root references don't contain the doc type string, e.g. BGM_2000_No <- doc type should be 2000.
        string omToken = omStandard.GetVersion();
        int nIndex = omRootElement.IndexOf(omToken, System.StringComparison.Ordinal);
        string omDocType = StringUtil.Substring(omRootElement, nIndex + omToken.Length + 1);
        nIndex = omDocType.IndexOf('_');
        if (nIndex > 0) {
          omDocType = StringUtil.Substring(omDocType, 0, nIndex);
        }
        omStandard.SetDocType(omDocType);
      }

      //Index the root element, like Release.ISA: /schema/element[@name='ISA']
      xpath = "/schema/element[@name='" + omRootElement + "']";
      // The root is the global element named by root_reference, and the cursor is left on it.
      _tree.SelectXPath(xpath);
      return _tree.GetCurrentNode();

    }
  }

  private string GetAttributeValue(XmlNode omPSCHEMATAG, string omSelector)
  {
    // Linear scan in attribute order; the first name equal to the selector wins, and null means
    // absent, which ReadField and ReadChildren use to tell ref, type and inline declarations
    // apart.
    Core.ObjectList omAttributes = omPSCHEMATAG.Attributes;
    for (int i = 0; i < omAttributes.Size(); i++) {
      AtomLink omSchemaTAG = (AtomLink)omAttributes.Get(i);
      if (omSchemaTAG.GetName().Equals(omSelector)) {
        return omSchemaTAG.GetValue();
      }
    }

    return null; // attribute not found 
  }

  private int GetDataType(string omRefName)
  {
    // Substring tests run in a fixed order that decides the code. AN contains A, so it is tested
    // first and gives 3, and N is tested only after AN. Any name containing ID gives 1, even if it
    // also contains DT, and a name with none of the markers gives 0.
    if (omRefName.IndexOf("ID", System.StringComparison.Ordinal) >= 0) {
      return 1;
    }
    if (omRefName.IndexOf("AN", System.StringComparison.Ordinal) >= 0) {
      return 3;
    }
    if (omRefName.IndexOf("A", System.StringComparison.Ordinal) >= 0) {
      return 2;
    }

    if (omRefName.IndexOf("DT", System.StringComparison.Ordinal) >= 0) {
      return 5;
    }
    if (omRefName.IndexOf("TM", System.StringComparison.Ordinal) >= 0) {
      return 6;
    }

    if (omRefName.IndexOf("N", System.StringComparison.Ordinal) >= 0) {
      return 4;
    }
    if (omRefName.IndexOf("R", System.StringComparison.Ordinal) >= 0) {
      return 7;
    }

    return 0;
  }
}
}
