namespace Ibe200.Database
{
	/// <summary>
	/// This EDINode implementation represents an EDI segment with no corresponding
	/// spec.
	/// </summary>
	internal class EdiTextNode : EdiContainerNode
	{
		public string Text = ""; // the name of the segment

		/*
		 * Constructor data
		 */
		public EdiTextNode(string text)
		{
			Text = text;
		}

		public void SetText( string text )
		{
			Text = text;
		}

		/*
		 * Identifying methods and variables.
		 */

		public override string NodeName()
		{
			return Text;
		}

		public override string NodeValue()
		{
			return "";
		}

		public override int NodeType()
		{
			return 2;
		}

		/// <summary>
		/// Element predicates are answered from the first child, which must be a segment node; any
		/// other child type makes the cast throw.
		/// </summary>
		public override SegmentGroup GetContextRecord()
		{
			EdiSegmentNode segment = (EdiSegmentNode)FirstChild();
			if ( segment == null )
				return null;
			return segment.GetRecord();
		}

	}
}
