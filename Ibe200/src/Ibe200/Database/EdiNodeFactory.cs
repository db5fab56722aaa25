/*
 * Maps an integer type code to a new EdiNode subclass, and each code equals the NodeType() of the
 * class it builds; the shorter overloads forward here with a null record or empty text.
 */
namespace Ibe200.Database
{
	/// <summary>
	/// Factory for creating EDINode impl.
	/// </summary>
	internal class EdiNodeFactory : CloneableBase
	{

		public EdiNode CreateNode( int type )
		{
			return CreateNode( type, null, "" );
		}

		public EdiNode CreateNode( int type, string text )
		{
			return CreateNode( type, null, text );
		}

		public EdiNode CreateNode( int type, SegmentGroup record )
		{
			return CreateNode( type, record, "" );
		}

		public EdiNode CreateNode( int type, SegmentGroup record, string text )
		{
			if ( type == 0 )
				return new EdiContainerNode();
			if ( type == 1 )
				return new EdiSegmentNode( record );
			if ( type == 6 )
				return new EdiRootNode();
			if ( type == 3 )
				return new EdiInterchangeNode( record );
			if ( type == 4 )
				return new EdiGroupNode( record );
			if ( type == 5 )
				return new EdiTransactionNode( record );
			// Only text nodes use the text argument, and the record is ignored here.
			if ( type == 2 )
				return new EdiTextNode( text );
			// Any code outside 0 to 6 throws.
			throw new EngineException( 1099, "Invalid EDINode type." );
		}

	}
}
