using System;
using System.Collections;

namespace Ibe200.Database
{
	/// <summary>
	/// Converts a message structure file into a document schema tree.
	/// </summary>
	internal class InterchangeConverter: CloneableBase
	{
		/// <summary>
		/// Names already issued within this converter are kept here, so segment and loop names stay
		/// unique across the whole tree built by one instance.
		/// </summary>
		private Hashtable _names = new Hashtable();

		public DocumentNode ConvertInterchange(string sPythonFile)
		{
			MessageContext omSchema = RecordsFileParser.LoadInterchange(sPythonFile);

			DocumentNode omStandard = new DocumentNode();
			// Any level other than 0 or 1 leaves the spec name unset, and the name built below
			// then starts with that unset value.
			switch (omSchema.GetLevel())
			{ //standard
			    case 0:
			        omStandard.SetSpecName("X12");
			        break;
			    case 1:
			        omStandard.SetSpecName("EFACT");
			        break;
			}
			omStandard.SetDocType(omSchema.GetId());
			omStandard.SetVersion(omSchema.GetDescription7());

			//Set the Standards dict properties.
			omStandard.SetName(omStandard.GetSpecName() + "_" + omStandard.GetVersion() + "_" + omStandard.GetDocType());

			AddRootSegment(omStandard, omSchema, omSchema.GetRootSet());

			return omStandard;
		}

		/// <summary>
		/// The root segment and all its LEVEL children are added as siblings under the parent, not
		/// nested under the root segment. The root must have at least one child, because the
		/// last-child access below throws on an empty list.
		/// </summary>
		private void AddRootSegment(SchemaNode2 omParentComponent, MessageContext omSchema, SegmentDef omSegmentLoop)
		{
			//Create the root component, which is usually the ST-dd. E.g. ST-834
			SegmentNode seg = new SegmentNode();
			seg.SetName(Hl7Utilities.GenerateUniqueName(_names, omSegmentLoop.GetTag(), false));
			seg.SetName2(omSegmentLoop.GetTag());
			seg.SetMinOccurs(omSegmentLoop.GetMinOccurs());
			seg.SetMaxOccurs(omSegmentLoop.GetMaxOccurs());

			RecordDef omSegment = omSchema.GetItem(omSegmentLoop.GetTag());
			if (omSegment == null) {
				throw Hl7Utilities.CreateValidationError("Could not find segment " + omSegmentLoop.GetTag());
			}
			AddElements(seg, omSegment);

			omParentComponent.AddChild(seg);

			//finish the parsing by processing each segment.
			Core.ObjectList v0 = omSegmentLoop.GetChildren();

			// Process each other segment in the transaction.
			int lastpos = v0.Size() - 1; // Faster than calling size() every time.
			// This loop stops one short of the last child, and the last child is added separately
			// afterwards. The overall result is the same as visiting every child in order.
			for (int i = 0; i < lastpos; i++) {
				SegmentDef omECONSP = (SegmentDef) v0.Get(i);
				AddSegment(omParentComponent, omSchema, omECONSP);
			}
			// normal traversal to about the last element.
			SegmentDef omCETSP = (SegmentDef) v0.Get(v0.Size() - 1);
			AddSegment(omParentComponent, omSchema, omCETSP);
		}

		private void AddSegment(SchemaNode2 omParentComponent, MessageContext omSchema, SegmentDef omLoop)
		{
			SegmentNode seg = new SegmentNode();
			seg.SetMinOccurs(omLoop.GetMinOccurs());
			seg.SetMaxOccurs(omLoop.GetMaxOccurs());
			seg.SetName2(omLoop.GetTag());
			seg.SetName(Hl7Utilities.GenerateUniqueName(_names, omLoop.GetTag(), false));

			// A segment that has children starts a loop. The loop takes over the min/max
			// occurrence, the segment itself is fixed to exactly one, and the segment plus its
			// children go inside the loop.
			if (omLoop.HasChildren())
			{
				//LOOP
				//Loop IDs are made by appending "Loop" to the id of the segment that starts the group.
				//This example: :'BEG': {'ID': 'BEG', 'MIN': 1, 'MAX': 1, 'LEVEL': []},

				//Create the loop using the same car as the segment.
				CompositeSpec loop = new CompositeSpec();
				// The loop name is the tag plus "Loop", made unique against every name issued so
				// far.
				loop.SetName(Hl7Utilities.GenerateUniqueName(_names, omLoop.GetTag() + "Loop", true));
				loop.SetMaxOccurs(omLoop.GetMaxOccurs());
				loop.SetMinOccurs(omLoop.GetMinOccurs());
				seg.SetMinOccurs(1);
				seg.SetMaxOccurs(1);
				omParentComponent.AddChild(loop);
				omParentComponent = loop;
			}

			// The segment must exist in the imported record definitions; otherwise conversion
			// stops with a validation error.
			RecordDef omSegment = omSchema.GetItem(omLoop.GetTag());
			if (omSegment == null) {
				throw Hl7Utilities.CreateValidationError("Could not find segment " + omLoop.GetTag());
			}
			AddElements(seg, omSegment);
			omParentComponent.AddChild(seg);

			if (omLoop.HasChildren())
			{
				Core.ObjectList v0 = omLoop.GetChildren();
				int lastpos = v0.Size(); // Faster than calling size() every time.
				for (int i = 0; i < lastpos; i++) {
					SegmentDef omECONSP = (SegmentDef) v0.Get(i);
					AddSegment(omParentComponent, omSchema, omECONSP);
				}
			}
		}

		/// <summary>
		/// Adds the fields of a record definition to a segment.
		/// </summary>
		private void AddElements(SegmentNode omSegment, RecordDef omSegmentDef)
		{
			Core.ObjectList v0;
			int lastpos;

			v0 = omSegmentDef.GetFields();
			lastpos = v0.Size(); // Faster than calling size() every time.
			for (int i = 0; i < lastpos; i++)
			{ 
				ParseState omElement = (ParseState)v0.Get(i);
				// BOTSID is the record-identifier field of the definitions file and does not
				// become an element.
				if (Hl7Utilities.EqualsNullSafe("BOTSID", omElement.GetTagName())) {
					continue;
				}
				SchemaNode3 omExpression;
				if (omElement.HasChildren())
				{
					omExpression = CreateComposite(omElement);
				}
				else
				{
					omExpression = CreateElement(omElement);
				}
				omSegment.AddElement(omExpression);
			}
		}

		/// <summary>
		/// Creates a composite element with its sub-elements.
		/// </summary>
		private CompositeNode CreateComposite(ParseState omElement)
		{
			CompositeNode omComposite = new CompositeNode();

			omComposite.SetName(NormalizeTag(omElement.GetTagName())); //my name
			omComposite.SetMinOccurs(UsageToMinOccurs(omElement.GetEscapeChar()));  //usage: M/O/C

			Core.ObjectList v0 = omElement.GetChildren();
			int lastpos = v0.Size(); // Faster than calling size() every time.
			for (int i = 0; i < lastpos; i++)
			{
				ParseState omSubElement = (ParseState)v0.Get(i);
				ElementDefinition omSubField = CreateElement(omSubElement);
				// Sub-elements are renamed from the composite's name with a two-digit position
				// starting at 1, replacing their own tag names.
				omSubField.SetName(Hl7Utilities.AppendTwoDigitNumber(omComposite.GetName(), i + 1));
				omComposite.AddChild(omSubField);
			}
			return omComposite;
		}

		/// <summary>
		/// Creates a simple element.
		/// </summary>
		private ElementDefinition CreateElement(ParseState omElement)
		{
			ElementDefinition omField = new ElementDefinition();
			omField.SetName(NormalizeTag(omElement.GetTagName())); //my name
			omField.SetMinLength(omElement.GetDepth());        //minlen
			omField.SetMaxLength(omElement.GetCount());        //maxlen
			omField.SetDataType(Hl7Utilities.ParseDataTypeCode(omElement.GetText()));
			omField.SetMinOccurs(UsageToMinOccurs(omElement.GetEscapeChar()));  //usage: M/O/C
			return omField;
		}

		private String NormalizeTag(String sTagID)
		{
		  // '#' in tag names becomes '_'.
		  return sTagID.Replace('#', '_');
		}

		/// <summary>
		/// Mandatory elements occur at least once, all others are optional.
		/// </summary>
		private int UsageToMinOccurs(char ch)
		{
		  // Only an exact 'M' counts as mandatory. 'C', 'O' and lowercase 'm' all give 0.
		  if (ch=='M') {
				return 1;
		  }
		  return 0;
		}
	}
}
