using System;

namespace Ibe200.Database
{
#if EDI_TRANSPORT
	internal class CountingWriter
	{
	private Core.StreamHelper _stream;
	private long _bytesWritten;

/*********************************
	Constructor for Output writer.  Initialize the fields.
	@param stream Stream to write to
*********************************/ 
	public CountingWriter(Core.StreamHelper stream)
	{
		
	if( stream == null )
	{
		throw new EngineException(3001, "OutputStream should not be null.");
	}
	
	_stream = stream;
	_bytesWritten = 0;
			
	}

	//******* Utility functions for output

/*********************************
	Returns the number of bytes written to the stream so far.
	@return Count of bytes written

	@exception IOException
*********************************/ 
	public long GetBytesWritten()
	{
		
		return _bytesWritten;
			
	}

/*********************************
	Write a string.
	
	@param text Write this string
	@exception IOException
*********************************/ 
	public CountingWriter WriteString(string text)
	{
		
	// Null or empty strings write nothing and leave the count unchanged.
	if( !StringUtil.IsNullOrEmpty(text) )
	{
		WriteBytes(StringUtil.GetBytes(text));
	}
	return this;
			
	}

/*********************************
	Write the int value converted to a string.
	
	@param value Write this value as a string
	@exception IOException
*********************************/ 
	public CountingWriter WriteInt(int value)
	{
		
		return WriteString((PdfConvert.IntToString(value)));
			
	}

/*********************************
	Write the double value converted to a string.
	
	@param value Write this value as a string
	@exception IOException
*********************************/ 
	public CountingWriter WriteDouble(double value)
	{
		
		return WriteString((PdfConvert.DoubleToString(value)));
			
	}

/*********************************
	Write the long value converted to a string
	
	@param value Write this value as a string
	@exception IOException
*********************************/ 
	public CountingWriter WriteLong(long value)
	{
		
		return WriteString((PdfConvert.LongToString(value)));
			
	}

/*********************************
	Write a CR LF sequence.

	@exception IOException
*********************************/ 
	public CountingWriter WriteLineBreak()
	{
		
	WriteBytes(new byte[]{(byte)'\r',(byte)'\n'});
	return this;
			
	}

/*********************************
	Write a byte array
	@param bytes Write this array 
	@exception IOException
*********************************/ 
	public CountingWriter WriteBytes(byte[] bytes)
	{
		
	if( bytes != null && bytes.Length > 0 )
	{
		WriteByteRange(bytes, 0, bytes.Length);
	}
	return this;
			
	}

/*********************************
	Output the byte passed in to output.
	@param value Write this byte
	@exception IOException 
*********************************/ 
	public CountingWriter WriteByte(byte value)
	{
		
	_stream.WriteByte(value);
	_bytesWritten = _bytesWritten + 1;
	return this;
			
	}

/*********************************
	Output the bytes to output.
	@param bytes Write this byte array
	@param offset Starting position within the bytes to write from
	@param size Number of bytes to write
	@exception IOException 
*********************************/  
	public CountingWriter WriteByteRange(byte[] bytes, int offset, int size)
	{
		
	_stream.Write(bytes, offset, size);
	// The byte count follows each write, so GetBytesWritten gives the total of bytes written so
	// far, for example for use as offsets.
	_bytesWritten = _bytesWritten + (int)size;
	return this;
			
	}

	
/*********************************
	Writes a space character.
	@exception IOException
*********************************/
	public CountingWriter WriteSpace()
	{
		
	// A space is written straight to the stream, so it counts as one byte.
	_stream.WriteByte((byte)'\u0020');
	_bytesWritten = _bytesWritten + 1;
	return this;
			
	}

}
#endif

/*
 * Implements the SAX DefaultHandler superclass for getting
 * various events during processing of an XML file.
 */
	internal class CodeListHandler : ElementTree
	{
/*********************************
	Constructs a handler that will store results in the given context.
	
	@param context Stores a list of Codes for each Element Name
*********************************/
    public CodeListHandler(ParseContext2 context)
    :base(null, new object())
    {
		
	_context = context;
			
    }



/*********************************
	Reset the members
*********************************/
    public void Load(string path)
    {
		
	_elementName = null;
	_codes = null;
	ResetParser();
	SetBuildTree(false);
	ParseFile(path);
		
    }

    public override void HandleStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
    {
		
	// Each Field element starts a new code list. Value elements are expected only inside a Field,
	// because _codes is null outside one.
	if( StringUtil.EqualsIgnoreCase(localName, "Field") )	// Field is found
	{
		_codes = new Core.ObjectList();
		_elementName = GetAttribute("Name");	// This is the element name from <Field Name="....">
	}
	else if( StringUtil.EqualsIgnoreCase(localName, "Value") )
	{
		_codes.Add(GetAttribute("Code")); // This is the qualifier code
	}
		
    }

    public override void HandleEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
    {
		
	if( StringUtil.EqualsIgnoreCase(qualifiedName, "Field") )
    {
		// A later Field with the same name replaces the earlier list in the context.
		_context.AddCodeList(_elementName, _codes); // insert the element name and its Codes
		_elementName = null;
		_codes = null;
    }
		
    }

	private ParseContext2 _context;
	private Core.ObjectList _codes;
	private string _elementName;

}

	internal class ParseContext2 : CloneableBase
	{
/*********************************
	Class holds the data extracted from the map file.
*********************************/
    public int GetStandard()
    {
        return _standard;
    }

    public void SetStandard(int standard)
    {
        _standard = standard;
    }

    public string GetRelease()
    {
        return _release;
    }
    
    public void SetRelease(string release)
    {
        _release = release;
    }
    
    public string GetMessageType()
    {
        return _messageType;
    }
    
    public void SetMessageType(string messageType)
    {
        _messageType = messageType;
    }

    public void AddSegmentDefinition(SchemaNode node)
    {
        HashtableHelper.Put(_segmentDefinitions, node.GetName(), node);
    }

    public SchemaNode FindSegmentDefinition(string name) // This does not check for null
    {
        return (SchemaNode) HashtableHelper.Get(_segmentDefinitions, name);
    }
    
    public void AddElementDefinition(SchemaNode node)
    {
        HashtableHelper.Put(_elementDefinitions, node.GetName(), node);
    }
    
    public SchemaNode FindElementDefinition(string name) // This does not check for null
    {
        return (SchemaNode) HashtableHelper.Get(_elementDefinitions, name);
    }
    
    public void AddCodeList(string name, Core.ObjectList codes)
    {
        HashtableHelper.Put(_codeLists, name, codes);
    }
    
    public Core.ObjectList FindCodeList(string name)
    {
        return (Core.ObjectList) HashtableHelper.Get(_codeLists, name);
    }

    public Core.ObjectList GetRootNodes()
    {
        return _rootNodes;
    }

    public void AddRootNode(SchemaNode node)
    {
        _rootNodes.Add(node);
    }

    public SchemaNode GetRootNode(int index)
    {
        
	if( index >= _rootNodes.Size() )
	{
	    return null;
	}
	
	return (SchemaNode) _rootNodes.Get(index);
	
    }

    public int GetRootNodeCount()
    {
        
	return _rootNodes.Size();
	
    }
    
//fields
	private System.Collections.Hashtable _segmentDefinitions = new System.Collections.Hashtable();
	private System.Collections.Hashtable _elementDefinitions = new System.Collections.Hashtable();
	private System.Collections.Hashtable _codeLists = new System.Collections.Hashtable();
    private int _standard;
    private string _release;
    private string _messageType;
    private Core.ObjectList _rootNodes = new Core.ObjectList();

}

/*
 * Implements the SAX DefaultHandler superclass for getting
 * various events during processing of an XML file.
 */
	internal class SchemaParser : ElementTree
    {
/*********************************
	Constructs a handler that writes its data to the given 
	context object.
	
	@param context Stores all the data extracted from a map file.
*********************************/
        public SchemaParser(ParseContext2 context)
        :base(null, new object())
        {
		
	_context = context;
	_elementHandler = new ElementHandler(_context);
	_codeListHandler = new CodeListHandler(_context);
	_groupDepth = -1;
	_currentNode = null;
			
        }

/*********************************
	Reset the table.
*********************************/
        public void ParseSchema(string path)
        {
		
	_groupDepth = -1;
	_currentNode = null;	
	_release = null;
	_agency = null;
	ResetParser();
	SetBuildTree(false);
	_groupStack.Clear();
	_path = path;
	ParseFile(path);
	
        }

	// Helper functions 
/*** This processes the <Include> and calls the appropriate handler. ***/
	private void ProcessInclude(string href)
	{
		
	Core.FilePath file = new Core.FilePath(new Core.FilePath(_path).GetParent(), href);
	string lowerName = Hl7Utilities.ToLowerInvariant(href);
	// An include is resolved relative to the schema file's folder and handled by its extension,
	// compared without regard to case. Other extensions are ignored.
	if( lowerName.EndsWith(".segment", System.StringComparison.Ordinal) )
	{
		_elementHandler.ParseSegmentFile(file.GetPath());
	}
	else if( lowerName.EndsWith(".codelist", System.StringComparison.Ordinal) )
	{
		_codeListHandler.Load(file.GetPath());
	}
		
	}
	
	private void ProcessMeta()
	{
		
	// Both Agency and Release must have been read before Meta ends, since ProcessMeta runs when
	// the Meta end tag is seen. Any agency other than "X12" is taken as EDIFACT.
	if( _agency == null || _release == null )
	{
		throw Hl7Utilities.CreateValidationError("Schema file is missing required information in the <Meta> element.");
	}
	if( StringUtil.EqualsIgnoreCase(_agency, "X12") )
	{
		_context.SetStandard(0);
		int release = Hl7Utilities.ParseInt(_release);
		if( _release.EndsWith("0", System.StringComparison.Ordinal) )
		{
			// X12 releases are normalised to a five-digit string: a release ending in 0 is divided
			// by ten first. For example, "004010" parses to 4010, becomes 401 and is padded to
			// "00401".
			release = release/10;
		}
		_release = Hl7Utilities.PadNumber(release, '0', 5); // Add 0's as necessary
		_context.SetRelease(_release);
	}
	else // Otherwise it is EDIFACT
	{
	// Handle EDIFACT here. The release is a version and a release, e.g. D95A, D01B
		_context.SetStandard(1);
		// An EDIFACT release is the version text followed by the release text, for example "D" and
		// "95A" giving "D95A". The version element has to be read before the Meta element closes.
		_release = _version + _release;
		_context.SetRelease(_release);
	}
		
	}
	
	private void ReadAttributes()
	{
		
	for( int i = 0; i < Attributes.Size(); i++)
	{
		AtomLink attribute = (AtomLink) Attributes.Get(i);
		if( attribute.IsNamed("name") )
		{
			_currentNode.SetName(attribute.GetValue() );
		}
		else if( attribute.IsNamed("ref") )
		{
		    _currentNode.SetRef(attribute.GetValue() ); // The name of the referenced element
		}
		else if( attribute.IsNamed("minOccurs") )
		{
		    _currentNode.SetMinOccurs( Hl7Utilities.ParseInt(attribute.GetValue()) );
		}
		else if( attribute.IsNamed("maxOccurs") )
		{
			string value = attribute.GetValue();
			if( StringUtil.EqualsIgnoreCase(value, "unbounded") )
			{
				// maxOccurs="unbounded" is stored as -1, the same value as SchemaNode.Unbounded.
				// Any other value is parsed as an integer.
				_currentNode.SetMaxOccurs(-1); // Store unbounded as -1
			}
			else
			{
				_currentNode.SetMaxOccurs( Hl7Utilities.ParseInt(value));
			}
		}
	}	
		
	}

	private void PushGroup(SchemaNode group)
	{
		 _groupStack.Add(group);
    }

    private SchemaNode PeekGroup()
    {
        
	if( _groupStack.Size() > 0 )
	{
		return (SchemaNode) _groupStack.Get(_groupStack.Size()-1);
	}

	return null;
	
	    
    }

    private SchemaNode PopGroup()
    {
        SchemaNode group = PeekGroup();
		
	if( group != null )
	{
		_groupStack.RemoveAt(_groupStack.Size()-1); // Delete the last item
	}
	
	return group;
	    
    }

    public override void HandleStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
    {
		
	// Text is collected from the last start tag onward, so the text of leaf elements such as
	// Release or Agency is read when their end tag arrives.
	_text = ""; // Clear the text content
	
	if( StringUtil.EqualsIgnoreCase(localName, "Include") ) // Check if this is a codelist or segment
	{
		ProcessInclude(GetAttribute("href"));
	}
	else if( _groupDepth >= 0 )
	{
		if( StringUtil.EqualsIgnoreCase(localName, "Segment") )
		{
			_currentNode = new SchemaNode();
			// With no open group, the segment is a top-level node of the message.
			SchemaNode parent = PeekGroup(); // Check what the current parent is
			
			if( parent != null )
			{
				parent.AddChild(_currentNode); //Add this segment to the current parent
			}
			else
			{
				_context.AddRootNode(_currentNode); //Add this segment to the current parent
			}
			// Attributes are read after the node is attached. The parent holds the same object, so
			// names set later still reach it.
			ReadAttributes();
		}
		else if( StringUtil.EqualsIgnoreCase(localName, "Group") )
		{
			_groupDepth++;
			_currentNode = new SchemaNode();
			PushGroup(_currentNode); // Push the new group onto the stack
			ReadAttributes();
		}
	}
	// No codelist info otherwise. Don't need to add attributes even to the overall map node
	else if( StringUtil.EqualsIgnoreCase(localName, "Group") )
	{
		string groupName = Hl7Utilities.ToLowerInvariant(GetAttribute("name"));
		// Only a group named "message" or "message_..." (matched case-insensitively) starts the
		// body. Segments and groups outside it are ignored, and the stack is cleared so nothing
		// from before the body carries over.
		if( groupName.Equals("message") || groupName.StartsWith("message_", System.StringComparison.Ordinal) )
		{
			// Depth 0 means inside the message body but not yet inside a nested group. Nested
			// groups count up from there.
			_groupDepth = 0; // We have found the main body of the message 
			_groupStack.Clear();
		}
	}
		
    }

    public override void HandleEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
    {
		
	// The end tag name is lower-cased, so names such as "Meta" and "MessageType" match in any
	// case.
	qualifiedName = Hl7Utilities.ToLowerInvariant(qualifiedName);

	if( qualifiedName.Equals("release") )
	{
		_release = _text.Trim(); // Just the content
	}
	else if( qualifiedName.Equals("agency") )
	{
		_agency = _text.Trim(); // Just the content
	}
	else if( qualifiedName.Equals("version") )
	{
		_version = _text.Trim(); // Just the content
	}
	else if( qualifiedName.Equals("messagetype") )
	{
		_context.SetMessageType(_text.Trim()); // Just the content
	}
	else if( qualifiedName.Equals("meta") )
	{
		ProcessMeta();
	}
	else if( _groupDepth >= 0 )
	{
		SchemaNode parent = null;
		if( qualifiedName.Equals("group") )
		{
			// The depth counter drops before the stack is popped. The outermost message group was
			// never pushed, so reaching -1 ends the message body without touching the stack.
			if( (--_groupDepth) < 0 )
			{
				//Finished the message body
			}
			else
			{
				// A group joins its parent only when its end tag is seen. Its child segments were
				// added when they started, so the children are already complete by the time the
				// group is attached.
				_currentNode = PopGroup();// Pop this group off of the stack
				parent = PeekGroup();
				if( parent != null )
				{
					parent.AddChild(_currentNode); // Add this group to its parent group
				}
				else
				{
					_context.AddRootNode(_currentNode); // Add this group to its parent group
				}
				_currentNode = null;
			}
		}
	
	}
		
    }

    public override void HandleText(string text)
    {
		
	_text += text; // Append characters
		
    }


//fields
	private ParseContext2 _context;
    private string _release;
	private string _agency;
	private string _version;
	private string _text;
	private string _path;
	private int _groupDepth;
	private SchemaNode _currentNode;
	private ElementHandler _elementHandler;
	private CodeListHandler _codeListHandler;
	private Core.ObjectList _groupStack = new Core.ObjectList();

    }

	internal class SchemaNode : CloneableBase
	{
	public const int Unbounded = -1;

/*********************************
	Constructor for a new Map Element, and initialized its fields.
*********************************/
	public SchemaNode()
	{
		
	}

/*********************************
	Reset the object
*********************************/
	public void Reset()
	{
		
	// Reset restores the same defaults as the field initialisers: exactly one occurrence, length 0
	// to 1, and a single entry.
	_minOccurs = 1;
	_maxOccurs = 1;
	_minLength = 0;
	_maxLength =1;
	_mergedEntries =1;	
	if( _children != null )
	{
		_children.Clear();
	}
	_name = null;
	_ref = null;
	_nodeName = null;
	_dataType = null;
	_info = null;
		
	}

	public string GetName()
	{
		return _name;
	}
	
	public void SetName(string name)
	{
		_name = name;
	}

	public string GetRef()
	{
		return _ref;
	}
	
	public void SetRef(string reference)
	{
		_ref = reference;
	}

	public string GetNodeName()
	{
		return _nodeName;
	}
	
	public void SetNodeName(string nodeName)
	{
		_nodeName = nodeName;
	}

	public int GetMinOccurs()
	{
		return _minOccurs;
	}
	
	public void SetMinOccurs(int minOccurs)
	{
		_minOccurs = minOccurs;
	}

	public int GetMaxOccurs()
	{
		return _maxOccurs;
	}
	
	public void SetMaxOccurs(int maxOccurs)
	{
		_maxOccurs = maxOccurs;
	}

	public int GetMinLength()
	{
		return _minLength;
	}
	
	public void SetMinLength(int minLength)
	{
		_minLength = minLength;
	}
	
	public int GetMaxLength()
	{
		return _maxLength;
	}
	
	public void SetMaxLength(int maxLength)
	{
		_maxLength = maxLength;
	}
	
	public string GetDataType()
	{
		return _dataType;
	}
	
	public void SetDataType(string dataType)
	{
		_dataType = dataType;
	}
	
    public int GetMergedEntries()
    {
	return _mergedEntries;
    }
    
    public void SetMergedEntries(int mergedEntries)
    {
        _mergedEntries = mergedEntries;
    }
    
    public Core.ObjectList GetChildren()
    {
        return _children;
    }
    
    public SchemaNode GetChild(int index)
    {
        if( _children == null || index >= _children.Size() )
	    {
		return null;
	    }
	
	    return (SchemaNode) _children.Get(index);
	    
    }
    
    public int GetChildCount()
    {
        return _children == null ? 0 : _children.Size();
    }

    public string GetInfo()
    {
        return _info;
    }
    
    public void SetInfo(string info)
    {
        _info=info;
    }

    public void AddChild(SchemaNode child)
    {
        if( _children == null )
	    {
		    _children = new Core.ObjectList();
	    }
	
	    _children.Add(child);
	
    }
    
    public bool HasChildren()
    {
        return (_children != null && _children.Size() > 0);
	
    }

    /// <summary>
    /// The tag is taken from the first leaf found by following first children, so a loop takes its
    /// tag from its leading segment.
    /// </summary>
    public string GetTagName()
    {
        if( this.HasChildren() )
	    {
		    return ((SchemaNode) _children.Get(0)).GetTagName();
	    }
	    else if ( this.GetName() != null )
	    {
		    return this.GetName();
	    }
	    else // Data elements might not have one
	    {
		    return this.GetRef();
	    }
            
    }

    /// <summary>
    /// For display, nodeName is preferred, then ref, then name.
    /// </summary>
    public string GetDisplayName()
    {
	    if( this.GetNodeName() != null )
	    {
		    return this.GetNodeName();
	    }
	    else if( this.GetRef() != null )
	    {
		    return this.GetRef();
	    }
	    return this.GetName();
    }

//The fields for the SchemaNode class
    private string _name;
	private string _ref;
	private string _nodeName;
	private int _minLength;
	private string _dataType;
    private Core.ObjectList _children;
	private string _info;
	
	private int _minOccurs = 1;
	private int _maxOccurs = 1;
	private int _maxLength =1;
	private int _mergedEntries =1;	

	}

	internal class EdiSchemaBuilder : CloneableBase
	{
/*********************************
	Main function for the converter - Maps a list of elements loaded to a Map Object by the XmlSAXParser
	@param path The path and filename for the map - C:\x12\x12_944.map
	@return A Map object with all the information from the map 
*********************************/
    public DocumentNode Build(string path)
    {
	    // USE SAX parser to get the Map
	    ParseContext2 context = new ParseContext2();
        SchemaParser parser = new SchemaParser(context);
        parser.ParseSchema(path);
	    DocumentNode document = new DocumentNode();
	    switch( context.GetStandard())
	    {
		    case 0 :
		    {
			    document.SetSpecName("X12");
			    break;
		    }
		    case 1 :
		    {
			    document.SetSpecName("EFACT");
			    break;
		    }
	    }
	    document.SetDocType(context.GetMessageType());
	    document.SetVersion(context.GetRelease());
	    AddNodes(document, context, context.GetRootNodes());
	    return document;
    }

    private void AddNodes(SchemaNode2 parent, ParseContext2 context, Core.ObjectList nodes)
    {
		
	for(int i=0; i<nodes.Size(); i++)
	{
		SchemaNode node = (SchemaNode) nodes.Get(i);
		if( node.HasChildren() )
		{
			CompositeSpec loop = new CompositeSpec();
			// Loop names are made unique across the whole build through the shared _usedNames
			// table, starting from the tag of the loop's first leaf segment plus "Loop".
			loop.SetName(Hl7Utilities.GenerateUniqueName(_usedNames, node.GetTagName()+"Loop", true));
			loop.SetMinOccurs(node.GetMinOccurs());
			loop.SetMaxOccurs(node.GetMaxOccurs());
			AddNodes(loop, context, node.GetChildren()); // Recursively call
			parent.AddChild(loop);
		}
		else
		{
			SegmentNode segment = new SegmentNode();
			segment.SetMinOccurs(node.GetMinOccurs());
			segment.SetMaxOccurs(node.GetMaxOccurs());
			segment.SetName2(node.GetTagName());
			segment.SetName(Hl7Utilities.GenerateUniqueName(_usedNames, node.GetDisplayName(), false));
			// A segment's structure is looked up by its ref. If the ref has no definition, the
			// segment is added without elements or a description.
			SchemaNode definition = context.FindElementDefinition(node.GetRef());
			if(definition != null)
			{
				segment.SetDescription(definition.GetInfo());
				// Add elements and bindings to it
				AddElements(segment, context, definition.GetChildren());
			}
			parent.AddChild(segment);
		}
	}
		
    }

    private void AddElements(SegmentNode segment, ParseContext2 context, Core.ObjectList elements)
    {
		
	int position = 0;
	for(int i=0; i<elements.Size(); i++)
	{
		SchemaNode element = (SchemaNode) elements.Get(i);
		SchemaNode definition = element;
		if(! Hl7Utilities.IsNullOrEmpty(element.GetRef()))
		{
			// An element with a ref takes its type, length and children from the shared
			// definition. Occurrence counts still come from the referencing element.
			definition = context.FindSegmentDefinition(element.GetRef());
		}
		
		SchemaNode3 node = null;
		// mergedEntries expands one schema entry into that many consecutive positions, and each
		// one gets its own position number. The default of 1 gives a single entry.
		for(int j = 0; j < (element.GetMergedEntries()); j++)
		{
			if( definition.HasChildren() )
			{
				node = CreateComposite(element, definition, context, segment.GetTag(), ++position);
			}
			else
			{
				node = CreateElement(element, definition, context, segment.GetTag(), ++position);
			}
			node.SetDescription(definition.GetInfo());
			segment.AddElement(node);
		}
	}	
		
    }

    private CompositeNode CreateComposite(SchemaNode element, SchemaNode definition, ParseContext2 context, string segmentTag, int position)
    {
	    CompositeNode composite = new CompositeNode();
	    if(element.GetMergedEntries() <= 1)
	    {
		    composite.SetName(element.GetDisplayName());
	    }
	    else
	    {
		    // Expanded entries are named by the segment tag plus a two-digit position, for example
		    // tag "N1" at position 3 becomes "N103", assuming AppendTwoDigits pads to two digits.
		    composite.SetName(Hl7Utilities.AppendTwoDigits(segmentTag, position));
	    }
	    composite.SetMinOccurs(element.GetMinOccurs());
	    composite.SetMaxOccurs(element.GetMaxOccurs());
	
	    int childPosition = 0;
	    Core.ObjectList children = definition.GetChildren();
	    for(int i=0; i<children.Size(); i++)
	    {
		    SchemaNode child = (SchemaNode) children.Get(i);
		    SchemaNode childDefinition = child;
		    if(! Hl7Utilities.IsNullOrEmpty(child.GetRef()))
		    {
			    childDefinition = context.FindSegmentDefinition(child.GetRef());
		    }
	
		    for(int j = 0; j < child.GetMergedEntries(); j++)
		    {
			    // Component positions count from 1 inside each composite, and the composite name
			    // is used as the prefix for component names.
			    ElementDefinition component = CreateElement(child, childDefinition, context, composite.GetName() , ++childPosition);
			    composite.AddChild(component);
		    }
	    }
	    return composite;
    }
    
    private ElementDefinition CreateElement(SchemaNode element, SchemaNode definition, ParseContext2 context, string parentName, int position)
    {
	    ElementDefinition result = new ElementDefinition();
	    if(element.GetMergedEntries() <= 1)
	    {
		    result.SetName(element.GetDisplayName());
	    }
	    else
	    {
		    result.SetName(Hl7Utilities.AppendTwoDigits(parentName, position));
	    }
	    result.SetMinOccurs(element.GetMinOccurs());
	    result.SetMaxOccurs(element.GetMaxOccurs());
	    result.SetMinLength(definition.GetMinLength());
	    result.SetMaxLength(definition.GetMaxLength());
	    result.SetDataType(ToDataType(definition.GetDataType()));
	    // Code lists are matched by the definition's name, which is the Name attribute of the
	    // Field element in the codelist file.
	    Core.ObjectList codes = context.FindCodeList(definition.GetName());
	    if(codes != null)
	    {
		    result.SetEnumValues(codes);
	    }
	    return result;
    }

    /// <summary>
    /// The numeric codes are the data type values used by ElementDefinition. Unknown or unlisted
    /// type names become 3, which is the code used for string.
    /// </summary>
    private int ToDataType(string typeName)
    {
	    // The comparison ignores case, so "Date" and "DATE" both map to 5.
	    typeName = Hl7Utilities.ToLowerInvariant(typeName);
	    if(typeName.Equals("string"))
	    {
		    return 3;
	    }
	    else if(typeName.Equals("decimal"))
	    {
		    return 4;
	    }
	    else if(typeName.Equals("time"))
	    {
	    	return 6;
	    }
	    else if(typeName.Equals("date"))
	    {
	    	return 5;
	    }
	    return 3; // Assume that anything missed is a string
    }

	private System.Collections.Hashtable _usedNames = new System.Collections.Hashtable();
	
	}

/*
 * Implements the SAX DefaultHandler superclass for getting
 * various events during processing of an XML file.
 */
	internal class ElementHandler : ElementTree
    {
        private const int StateNone = 0;
        private const int StateData = 1;
        private const int StateComposite = 2;
        private const int StateSegment = 3;

/*********************************
	Constructs a handler that will store results in the given context.
	
	@param context Stores data element information
*********************************/
        public ElementHandler(ParseContext2 context)
        :base(null, new object())
        {
		
	_context = context;
	_current = null;
	_parent = null;

        }

/*********************************
	Reset the tables and stack.
*********************************/
        public void ParseSegmentFile(string path)
        {
		
	_states.Clear();
	PushState(StateNone);
	_current = null;
	_parent = null;

	ResetParser();
	SetBuildTree(false);
	ParseFile(path);
		
        }
	
	public int PeekState()
	{
		
	if( _states.Size() == 0)
	{
		return 0;
	}

	return (int) _states.Get(_states.Size()-1);
	
	}

	public void PushState(int state)
	{
		 _states.Add(state);
	    }
	
	 public void PopState() 
	 {
		if(_states.Size() > 0)
		{
			_states.RemoveAt(_states.Size()-1);
		}
	 }

	private void ReadAttributes()
	{
		
	for( int i = 0; i < Attributes.Size(); i++)
	{
		AtomLink attribute = (AtomLink) Attributes.Get(i);
		if( attribute.IsNamed("name") )
		{
			_current.SetName(attribute.GetValue() );
		}
		else if( attribute.IsNamed("info") )
		{
		    _current.SetInfo(attribute.GetValue() );
		}
		else if( attribute.IsNamed("type") )
		{
		    _current.SetDataType(attribute.GetValue() );
		}
		else if( attribute.IsNamed("minLength") )
		{
		    _current.SetMinLength( Hl7Utilities.ParseInt(attribute.GetValue()) );
		}
		else if( attribute.IsNamed("maxLength") )
		{
		    _current.SetMaxLength( Hl7Utilities.ParseInt(attribute.GetValue()) );
		}
		else if( attribute.IsNamed("ref") )
		{
		    _current.SetRef(attribute.GetValue() );
		}
		else if( attribute.IsNamed("nodeName") )
		{
		    _current.SetNodeName(attribute.GetValue() );
		}
		else if( attribute.IsNamed("mergedEntries") )
		{
		    _current.SetMergedEntries(Hl7Utilities.ParseInt(attribute.GetValue()));
		}
		else if( attribute.IsNamed("minOccurs") )
		{
		    _current.SetMinOccurs( Hl7Utilities.ParseInt(attribute.GetValue()) );
		}
		else if( attribute.IsNamed("maxOccurs") )
		{
			string value = attribute.GetValue();
			if( StringUtil.EqualsIgnoreCase(value, "unbounded") )
			{
				_current.SetMaxOccurs(-1); // Store unbounded as -1
			}
			else
			{
				_current.SetMaxOccurs( Hl7Utilities.ParseInt(value));
			}
		}
	}
		
	}

    public override void HandleStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
    {
		
		int state = PeekState();
		string name = Hl7Utilities.ToLowerInvariant(localName);	
		if( name.Equals("data") )
		{
			// Data and composite elements nest through the _parent/_current pair rather than
			// through a node stack. This supports only one level of parent, so a data element
			// inside a composite attaches to that composite.
			_parent = _current;
			_current = new SchemaNode();	// Create the element
			PushState(StateData);
			ReadAttributes();
		}
		// Don't push and pop composites - because data elements keep a reference to their parent
		// Composites would keep a reference to the underlying segment, which could get overwritten.
		else if( name.Equals("composite") )
		{
			_compositeParent = _current;
			_parent = _current;
			_current = new SchemaNode();	// Create the element
			PushState(StateComposite);
			ReadAttributes();
		}
		else if(name.Equals("segment") && state == StateNone)
		{
			// This only gets defined in an element list file, or within a segment included from another file
			// and if state == 0 then this is not within one of those types of files
					_parent = null;
			_current = new SchemaNode();	// Create the element
			PushState(StateSegment);
			ReadAttributes();
		}

    }

    public override void HandleEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
    {
		
	string name = Hl7Utilities.ToLowerInvariant(qualifiedName);

	if( name.Equals("data") )
	{
		if( _current != null )
		{
			// A named data or composite element is a reusable definition stored in the context. An
			// unnamed one is an inline child of the enclosing node. An unnamed element with no
			// enclosing node would fail on the null parent.
			if( !Hl7Utilities.IsNullOrEmpty(_current.GetName()) )
			{
				_context.AddSegmentDefinition(_current); // Add to the context
			}
			else // Not a reference to another element
			{
				_parent.AddChild(_current); // inserted as a child of the parent
			}
			// Control goes back to the enclosing node, which may be null when the element was a
			// top-level definition.
			_current = _parent;// If the parent was null, the current element will be null 
			PopState();
			if( PeekState() == StateComposite )
			{
				_parent = _compositeParent;
			}
			return;
		}
	}
	// Don't push and pop composites - because data elements keep a reference to their parent
	// Composites would keep a reference to the underlying segment, which could get overwritten.
	else if( name.Equals("composite") )
	{
		if( _current != null )
		{
			if( !Hl7Utilities.IsNullOrEmpty(_current.GetName()) )
			{
				_context.AddSegmentDefinition(_current); // Add to the context
			}
			else // Not a reference to another element
			{
				_parent.AddChild(_current); // inserted as a child of the parent
			}
			_current = _parent;// If the parent was null, the current element will be null 
			PopState();
			return;
		}
	}
	else if( name.Equals("segment") )
	{
		// Segments are stored through AddElementDefinition, keyed by name. Data and composite
		// definitions are stored through AddSegmentDefinition. The lookups in EdiSchemaBuilder
		// follow this same crossed naming.
		_context.AddElementDefinition(_current); // Add to the context
		PopState();
		_current = _parent = null;
	}

    }

//fields
    private ParseContext2 _context;
    private SchemaNode _current;
	private SchemaNode _parent;
	private SchemaNode _compositeParent;
	private Core.ObjectList _states = new Core.ObjectList();

    }
    
    internal class ModelReader : CloneableBase
    {
    /*
     * APPLICATION MAIN METHODS SECTION
     * These methods are specific to this class, and are not automatically generated
     *
    */

/*********************************
	The main routine that loads a map and returns it.
	@param path the path and filename of the map
	@return A DocumentNode loaded with the map's data.
*********************************/
	public DocumentNode ReadFromString(string path)
	{
		
		ElementTree tree = new ElementTree(null, new object());
		tree.ParseFile(path);
		return BuildDocument(tree.Root);
	}

	public DocumentNode ReadFromStream(Core.StreamHelper stream)
	{
		
		ElementTree tree = new ElementTree(null, new object());
		tree.ParseStream(stream);
		return BuildDocument(tree.Root);
	}

	private DocumentNode BuildDocument(XmlNode root)
	{
		
	DocumentNode document = new DocumentNode();
	document.SetName(GetAttribute(root, "name"));
    document.SetDocType(GetAttribute(root, "docType"));
    document.SetSpecName(GetAttribute(root, "specName"));
    document.SetVersion(GetAttribute(root, "version"));
    for(XmlNode child = root.GetFirstChild(); child != null; child = child.GetNextSibling())
    {
		document.AddChild(ReadNode(child));
    }
    return document;
		
	}
    
    private SchemaNode2 ReadNode(XmlNode node)
    {
		
	string name = node.GetLocalName();
    if("seg".Equals(name))
    {
		return ReadSegment(node);
    }
    else if("loop".Equals(name))
    {
		return ReadLoop(node);
    }
    // A child other than seg or loop is added as null.
    return null;
		
    }

    private SchemaNode2 ReadSegment(XmlNode node)
    {
		
	SegmentNode segment = new SegmentNode();
	segment.SetName(GetAttribute(node, "name"));
	segment.SetName2(GetAttribute(node, "tag"));
	segment.SetMinOccurs(GetIntAttribute(node, "minOccurs"));
	segment.SetMaxOccurs(GetIntAttribute(node, "maxOccurs"));

    for(XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
    {
       // Any child that is not relVal is read as an element. An unknown tag gives a null element.
       if("relVal".Equals(child.GetLocalName()))
       {
			segment.AddRule(ReadRule(child));
       }
       else
       {
			segment.AddElement(ReadElement(child));
       }
    }
    return segment;
		
    }

    private ElementEventHandler ReadRule(XmlNode node)
    {
	    ElementEventHandler rule = new ElementEventHandler();
	    rule.SetType(GetIntAttribute(node, "valType"));
	    string qualifier = GetAttribute(node, "qualifier");
	    // A non-empty qualifier is added as the first subject, ahead of the comma-separated
	    // subjects.
	    if((qualifier != null && (qualifier.Length > 0)))
	    {
		    rule.AddSubject(qualifier);
	    }

	    EdiPathStep tokens = new EdiPathStep(GetAttribute(node, "subjects"), ",");
	    while(tokens.HasMoreTokens())
	    {
		    rule.AddSubject(tokens.NextToken());
	    }
	    return rule;
	
    }

    private SchemaNode3 ReadElement(XmlNode node)
    {
		
	string name = node.GetLocalName();
    if("sde".Equals(name))
    {
		return ReadSimpleElement(node);
    }
    else if("cde".Equals(name))
    {
		return ReadComposite(node);
    }
    return null;
		
    }

    private ElementDefinition ReadSimpleElement(XmlNode node)
    {
		
	ElementDefinition element = new ElementDefinition();
	element.SetName(GetAttribute(node, "name"));
	element.SetDataType(GetIntAttribute(node, "type"));
	element.SetMinOccurs(GetIntAttribute(node, "minOccurs"));
	element.SetMaxOccurs(GetIntAttribute(node, "maxOccurs"));
	element.SetMinLength(GetIntAttribute(node, "minLen"));
	element.SetMaxLength(GetIntAttribute(node, "maxLen"));
	element.ParseEnumValues(GetAttribute(node, "enum"));

	return element;
		
    }

    private CompositeNode ReadComposite(XmlNode node)
    {
		
	CompositeNode composite = new CompositeNode();
	composite.SetName(GetAttribute(node, "name"));
	composite.SetMinOccurs(GetIntAttribute(node, "minOccurs"));
	composite.SetMaxOccurs(GetIntAttribute(node, "maxOccurs"));
	
	for(XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
	{
		if("relVal".Equals(child.GetLocalName()))
		{
			composite.AddHandler(ReadRule(child));
		}
		else
		{
			composite.AddChild(ReadSimpleElement(child));
		}
	}

	return composite;
		
    }

    private SchemaNode2 ReadLoop(XmlNode node)
    {
		
	CompositeSpec loop = new CompositeSpec();
	loop.SetName(GetAttribute(node, "name"));
	loop.SetMinOccurs(GetIntAttribute(node, "minOccurs"));
	loop.SetMaxOccurs(GetIntAttribute(node, "maxOccurs"));

	for(XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
	{
		loop.AddChild(ReadNode(child));
	}
    return loop;
		
    }

    private string GetAttribute(XmlNode node, string name)
    {
		
	Core.ObjectList attributes = node.Attributes;
    for(int i = 0; i < attributes.Size(); i++)
    {
	    AtomLink attribute = (AtomLink) attributes.Get(i);
		    if(attribute.GetName().Equals(name))
		    {
		    	return attribute.GetValue();
	    }
    }

    return null;
		
    }

    private int GetIntAttribute(XmlNode node, string name)
    {
		
	// Every integer attribute is read this way, including ones that are missing, where
	// GetAttribute returns null.
	return Hl7Utilities.ParseInt(GetAttribute(node, name));
		
    }

    }
    
    internal class XmlNodeFactory
    {
  
  
	//Static methods to simplify code
    public static AtomLink CreateAttribute(string name, string value)
    {
		
	return new AtomLink(name, "", "", value);
		
    }

    public static AtomLink CreateIntAttribute(string name, int value)
    {
		
	return new AtomLink(name, "", "", value+"");
		
    }

    public static XmlNode CreateNode(string name, Core.ObjectList attributes, string text)
    {
		
	return new XmlNode(null, "", name, "", name, attributes, new Core.ObjectList(), 0, 0){Text = text};
		
    }

    }

	internal class ParseState : CloneableBase
	{
/*********************************
	Initialize an Element object
*********************************/
	public void Reset()
	{
		
	_depth = 1;
	_count = 1;
	_escapeChar = '\u0000';
	_tagName = null;
	_text = null;
	if( _children != null )
	{
		_children.Clear();
	}
	
	}

	public string GetTagName()
	{
		return _tagName;
	}
		
	public void SetTagName(string tagName)
	{
		_tagName = tagName;
	}
	
	public char GetEscapeChar()
	{
		return _escapeChar;
	}
	
	public void SetEscapeChar(char escapeChar)
	{
		_escapeChar = escapeChar;
	}

	public int GetDepth()
	{
		return _depth;
	}
	
	public void SetDepth(int depth)
	{
		_depth = depth;
	}

	public int GetCount()
	{
		return _count;
	}
	
	public void SetCount(int count)
	{
		_count = count;
	}
		
	public string GetText()
	{
		return _text;
	}
	
	public void SetText(string text)
	{
		_text = text;
	}
	
	public bool HasChildren()
	{
		return (_children != null && _children.Size() > 0);
		
	}

	public Core.ObjectList GetChildren()
	{
		return _children;
	}
	
	public void AddChild(ParseState child)
	{
		
		if(_children == null)
		{
			_children = new Core.ObjectList();
		}
		_children.Add(child);
		// Adding a child clears the node's own text, so a node holds either text or children.
		_text="";
	}
		
//The fields for the Element
	private string _tagName; // The element name
	private char _escapeChar;
	private string _text;	// The element value
	private Core.ObjectList _children;  // For composites, a vector of its data elements
	private int _depth = 1;
	private int _count = 1;
		
	}

	internal class MessageContext : CloneableBase
	{
    
/*********************************
	Structure to hold information related to a data element type.
*********************************/
	public string GetId()
	{
		return _id;
	}
	
	public void SetId(string id)
	{
		_id = id;
	}

	public string GetDescription7()
	{
		return _description;
	}
	
	public void SetDescription(string description)
	{
		_description = description;
	}

	public int GetLevel()
	{
		return _level;
	}
	
	public void SetLevel(int level)
	{
		_level = level;
	}

	public SegmentDef GetRootSet()
	{
		return _rootSet;
	}
	
	public void SetRootSet(SegmentDef rootSet)
	{
		_rootSet = rootSet;
	}

	public void SetIndex(System.Collections.Hashtable index)
	{
		_index = index;
	}

	public RecordDef GetItem(string key)
	{
		return (RecordDef) HashtableHelper.Get(_index, key);
	}

//The fields
    private string _id;
	private string _description;
	private int _level;
	private SegmentDef _rootSet;
	private System.Collections.Hashtable _index;

    }
}
