namespace Ibe200.Database
{
	/// <summary>
	/// This EDINode implementation represents an X12 Interchange Envelope.
	/// </summary>
	internal class EdiInterchangeNode : EdiContainerNode
	{
		/*
		 * Class Data 
		 */
		// The interchange control header metadata.
		private SegmentGroup _record = null;

		/*
		 * Constructor 
		 */
		public EdiInterchangeNode(SegmentGroup record)
		{
			_record = record;
		}

		public void SetRecord( SegmentGroup record )
		{
			_record = record;
		}


		/*
		 * Meta info access. 
		 */

		/**
		 * SETID = IX
		 */
		public override string NodeName()
		{
			// Every interchange node is named "IX", so paths tell interchanges apart by position
			// or predicate, not by name.
			return "IX";
		}

		public override string NodeValue()
		{
			// A null record throws here, for example when the factory is called without one.
			return _record.GetDefinitionName();
		}

		public override int NodeType()
		{
			return 3;
		}

		public override SegmentGroup GetRecord()
		{
			return _record;
		}

		public override SegmentGroup GetContextRecord()
		{
			return _record;
		}

	}
}
