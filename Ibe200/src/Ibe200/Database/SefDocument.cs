/*
 * Gathers what SefReader extracts from a SEF file: a title, a usage mode, a document code, five
 * hashtables of definitions and an ordered list of text entries. Each Add method files an object
 * under a key it reads from that object, and the matching Find looks it up by the same key and
 * casts it back. The Get methods hand out the live tables and list, so changes made through them
 * alter the document itself.
 */
using System;
using System.Collections;
using System.Globalization;
using Core;

namespace Ibe200.Database
{
	/// <summary>SEF class</summary>
	internal class SefDocument : CloneableBase
	{
		private int usageMode;
		private string documentCode;
		private string title = "";
		private Hashtable sets = new Hashtable();
		private Hashtable segments = new Hashtable();
		private Hashtable composites = new Hashtable();
		private Hashtable elements = new Hashtable();
		private Hashtable codeSets = new Hashtable();
		private Core.ObjectList texts = new Core.ObjectList();
		
		public SefDocument()
		{
			usageMode = 0;
		}
		
		public string GetTitle()
		{
			return title;
		}
		
		public void SetTitle(string value)
		{
			title = value;
		}
		
		public int GetUsageMode()
		{
			return usageMode;
		}
		
		/// <summary>
		/// Matching ignores case; "X" gives mode 0, "UN" gives mode 1, and any other value leaves
		/// the current mode, 0 from the constructor, unchanged.
		/// </summary>
		public void SetUsageMode(string value)
		{
			value = value.ToUpper(CultureInfo.InvariantCulture);
			if (value.Equals("X"))
			{
				usageMode = (int) ('\x0000');
				return ;
			}
			if (value.Equals("UN"))
			{
				usageMode = '\x0001';
			}
		}
		
		public string GetDocumentCode()
		{
			return documentCode;
		}
		
		/// <summary>
		/// Reads usageMode, so SetUsageMode must run first. With pieces "AB" and "123456", mode 0
		/// gives "AB12" and mode 1 gives "AB123456"; mode 0 needs a second piece of at least two
		/// characters or Substring throws.
		/// </summary>
		public void BuildDocumentCode(string value)
		{
			string[] parts = Hl7Utilities.SplitOn(value, ' ');
			documentCode = parts[0] + (usageMode == (int) ('\x0000') ? parts[1].Substring(0, (2) - (0)) : parts[1]);
		}
		
		public Hashtable GetSets()
		{
			return sets;
		}
		
		public Hashtable GetSegments()
		{
			return segments;
		}
		
		public Hashtable GetComposites()
		{
			return composites;
		}
		
		public Hashtable GetElements()
		{
			return elements;
		}
		
		public Hashtable GetCodeSets()
		{
			return codeSets;
		}
		
		public Core.ObjectList GetTexts()
		{
			return texts;
		}
		
		public void AddSet(MessageDefinition value)
		{
			HashtableHelper.Put(sets, value.GetIdentifier(), value);
		}
		
		public MessageDefinition FindSet(string key)
		{
			return (MessageDefinition) HashtableHelper.Get(sets, key);
		}
		
		public void AddSegment(SegmentType value)
		{
			HashtableHelper.Put(segments, value.GetName(), value);
		}
		
		public SegmentType FindSegment(string key)
		{
			return (SegmentType) HashtableHelper.Get(segments, key);
		}
		
		public void AddComposite(TypeDefinition value)
		{
			HashtableHelper.Put(composites, value.GetName(), value);
		}
		
		public TypeDefinition FindComposite(string key)
		{
			return (TypeDefinition) HashtableHelper.Get(composites, key);
		}
		
		/// <summary>
		/// Elements are keyed by GetValue, not by a name as segments, composites and code sets are.
		/// </summary>
		public void AddElement(ValueRange value)
		{
			HashtableHelper.Put(elements, value.GetValue(), value);
		}
		
		public ValueRange FindElement(string key)
		{
			return (ValueRange) HashtableHelper.Get(elements, key);
		}
		
		public void AddCodeSet(FieldGroup value)
		{
			HashtableHelper.Put(codeSets, value.GetName(), value);
		}
		
		public FieldGroup FindCodeSet(string key)
		{
			return (FieldGroup) HashtableHelper.Get(codeSets, key);
		}
		
		public void AddText(TextEntry value)
		{
			texts.Add(value);
		}
	}
}
