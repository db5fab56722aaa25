namespace Ibe200.Database
{
	/// <summary>
	/// This EDINode implementation represents an X12 Functional Group
	/// Envelope.
	/// </summary>
	internal class EdiGroupNode : EdiContainerNode
	{

		/*
		 * Class data
		 */
		// The Functional Group control header metadata.
		private SegmentGroup _record = null;

		/*
		 * Constructor  
		 */
		public EdiGroupNode(SegmentGroup record)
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

		/**
	 * SETID = FG
	 */
		public override string NodeName()
		{
			// Every functional group node is named "FG"; its definition name is the alternative
			// match in MatchesName.
			return "FG";
		}

		public override string NodeValue()
		{
			// A null record throws here, for example when the factory is called without one.
			return _record.GetDefinitionName();
		}

		public override int NodeType()
		{
			return 4;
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
