namespace Ibe200.Database
{
	/// <summary>
	/// This EDINode implementation represents an EDI segment.
	/// </summary>
	internal class EdiSegmentNode : EdiNode
	{
		private SegmentGroup _record;

		public EdiSegmentNode(SegmentGroup record)
		{
			_record = record;
		}

		public void SetRecord( SegmentGroup record )
		{
			_record = record;
		}

		/*
		 * Identifying methods and variables.
		 */

		public override string NodeName()
		{
			// The segment name comes from its record, so a node built without one throws on any
			// name match.
			return _record.GetName();
		}

		public override string NodeValue()
		{
			return _record.GetDefinitionName();
		}

		public override int NodeType()
		{
			return 1;
		}

		/// <summary>
		/// GetContextRecord is not overridden, so predicates tested against a segment node itself
		/// always fail.
		/// </summary>
		public override SegmentGroup GetRecord()
		{
			return _record;
		}

	}
}
