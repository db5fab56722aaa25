namespace Ibe200.Database
{
	/// <summary>
	/// This EDINode implementation represents an X12 Transaction Set
	/// Envelope.
	/// </summary>
	internal class EdiTransactionNode : EdiContainerNode
	{

		/*
		 * Class data 
		 */
		// This holds the metadata for the Transaction Set envelope.
		private SegmentGroup _record = null;

		/*
		 * Constructor 
		 */
		public EdiTransactionNode(SegmentGroup record)
		{
			_record = record;
		}

		public void SetRecord( SegmentGroup record )
		{
			_record = record;
		}


		/*
		 * Meta info access 
		 */

		public override string NodeName()
		{
			// Every transaction node is named "TX"; its definition name is the alternative match
			// in MatchesName.
			return "TX";
		}

		public override string NodeValue()
		{
			// A null record throws here, for example when the factory is called without one.
			return _record.GetDefinitionName();
		}

		public override int NodeType()
		{
			return 5;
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
