using System;
namespace Ibe200.Database
{
	/// <summary>
	/// This class is the base class for all data-type node classes.
	/// Each node can be part of a tree with a single parent and sibling nodes to the left and right (both possibly <B>null</B>).
	/// </summary>
	internal class EdiNode : CloneableBase
	{
		// Node Navigation methods and variables
		private EdiNode _parent; // the parent of this node
		private EdiNode _nextSibling; // the right sibling of this node
		private EdiNode _previousSibling; // the left sibling of this node

		public EdiNode GetParent()
		{
			return _parent;
		}

		public void SetParent( EdiNode parent )
		{
			_parent = parent;
		}

		public virtual int ChildCount()
		{
			return 0;
		}

		public virtual EdiNode FirstChild()
		{
			return null;
		}

		public virtual EdiNode LastChild()
		{
			return null;
		}

		///////////////////////////////////////////////////////////////////////
		/// Node identification methods and variables
		///////////////////////////////////////////////////////////////////////

		// Name of the node, e.g. the segment ID.
		public virtual string NodeName()
		{
			return "";
		}

		// Identifier of the definition behind this node.
		public virtual string NodeValue()
		{
			return "";
		}

		// A unique ID to identify node types for doing switch() statements
		// instead of lots of if/else if statements.
		public virtual int NodeType()
		{
			return 0;
		}

		// return the next node to the right
		public EdiNode GetNextSibling()
		{
			return _nextSibling;
		}

		// set the node to the right, also setting this node's
		// left node to the given node
		public void SetNextSibling(EdiNode node)
		{
			_nextSibling = node;
			if ( node != null )
				node._previousSibling = this;
		}

		// return the node to the left
		public EdiNode GetPreviousSibling()
		{
			return _previousSibling;
		}

		// set the node to the left, also setting the given node's
		// right node to this node (i.e. not having to do it directly more than once)
		public void SetPreviousSibling( EdiNode node )
		{
			_previousSibling = node;
			if ( node != null )
				node._nextSibling = this;
		}

		// add a node to the list of children
		public virtual void AppendChild(EdiNode node)
		{
		}

		// insert a node into the list of children
		public virtual void InsertChild( EdiNode node, int position )
		{
		}

		public virtual SegmentGroup GetRecord()
		{
			return null;
		}

		public virtual SegmentGroup GetContextRecord()
		{
			return null;
		}

		///////////////////////////////////////////////////////////////////////
		/// Node Path Query methods and variables
		///////////////////////////////////////////////////////////////////////

		/**
		 * Check this node to see if the data contents of the corresponding
		 * EDI element matches the given element value.
		 */
		public bool HasElementValue( string elementName, string value )
		{
			SegmentGroup record = GetContextRecord();
			if ( record == null )
				return false;
			RepeatingElement element = record.FindSegment( elementName );
			if ( element == null )
				return false;
			return StringUtil.EqualsIgnoreCase( value, element.GetCurrentValue() );
		}

		/**
		 * Check this node to see if the the given field name exists as 
		 * an element inside it (i.e. it is a parent to an element with
		 * the given name.)  If there is also an element value, check 
		 * to make sure the element containing the field name has the
		 * given value in it.
		 */
		public bool HasElement( string elementName, string value )
		{
			SegmentGroup record = GetContextRecord();
			if ( record == null )
				return false;
			RepeatingElement element = record.FindSegment( elementName );
			if ( element == null )
				return false;
			return ( value == null || StringUtil.EqualsIgnoreCase( value, element.GetCurrentValue() ) );
		}

		/**
		 * Check this node to see if its name or value matches this path part.
		 * An empty part or "*" matches any node.
		 */
		public virtual bool MatchesName( string name )
		{
			if ( name == null || name.Length == 0 || name.Equals( "*" ) )
				return true;
			if ( StringUtil.EqualsIgnoreCase( name, NodeName() ) )
				return true;
			return StringUtil.EqualsIgnoreCase( name, NodeValue() );
		}

		/**
		 * Resolves the current step of a path query.  When matchSelf is set,
		 * this node itself is checked against the step; otherwise the matching
		 * child is searched.  If the path has further steps, resolution goes on
		 * from the node found.
		 *
		 * A step may carry a predicate in brackets: a position, an attribute
		 * test (@name or @name=value), last() or last()-n, or an element test
		 * (name or name=value).
		 */
		public EdiNode ResolvePath( EdiPathStep path, bool matchSelf )
		{
			// Each call consumes one step of the path; the recursive call at the end takes the
			// next one from the same cursor.
			EdiNode result = null;
			string step = path.NextToken();
			if ( step.Equals( "." ) ) // ignore this.
				result = this;
			else if ( step.Equals( ".." ) ) // moving to the parent level is done straight away
				result = _parent;
			else
			{
				int index = 0;
				int end = 0;
				string predicate = "";
				// Only the first bracket pair is read; text after the closing bracket is dropped
				// together with the predicate.
				if ( ( index = step.IndexOf( "[", System.StringComparison.Ordinal ) ) > -1 )
				{
					end = step.IndexOf( "]", index, System.StringComparison.Ordinal );
					predicate = StringUtil.Substring( step, index + 1, end ).Trim();
					step = StringUtil.Substring( step, 0, index ).Trim();
				}
				// With matchSelf set, a named step that does not match this node ends the query at
				// once; an empty step always passes.
				if ( step.Length > 0
					& matchSelf
					&& !MatchesName( step ) )
					return null;
				// A predicate on a node without children is ignored, so with matchSelf the node
				// itself is returned, and otherwise the result stays null.
				if ( predicate.Length > 0
					&& FirstChild() != null )
				{
					if ( IsNumeric( predicate ) )
					{
						// Positions are 1-based and count only children matching the step name,
						// e.g. "N1[2]" skips the first N1 and stops at the second. The bound check
						// uses the count of all children.
						index = ParseNumber( predicate );
						if ( index < 1 || index > ChildCount() )
							return null;
						if ( !matchSelf )
						{
							// If fewer same-named children exist than the position asks for, the
							// loop runs off the end and the result is null.
							result = FirstChild();
							for ( ; result != null; result = result._nextSibling )
							{
								if ( result.MatchesName( step ) )
									index--;
								if ( index == 0 )
									break;
							}
						}
						else if ( index != 1 )
							return null;
					}
					else if ( predicate.StartsWith( "@", System.StringComparison.Ordinal ) )
					{
						string attributeName = "";
						string attributeValue = "";
						// The "=" must follow a name of at least one character, so "@=x" is read
						// as a bare name.
						if ( ( index = predicate.IndexOf( "=", 1, System.StringComparison.Ordinal ) ) > 1 )
						{
							attributeName = StringUtil.Substring( predicate, 1, index ).Trim();
							index++;
							end = predicate.Length - 1;

							// Surrounding quotes of either kind are stripped only when the last
							// character is a quote; a value like 'PO' becomes PO.
							char quote = predicate[end];
							if ( quote == '"' || quote == '\'' )
							{
								while ( index <= end && predicate[index] == quote )
									index++;
							}
							quote = predicate[end];
							if ( quote == '"' || quote == '\'' )
							{
								while ( end >= index && predicate[end] == quote )
									end--;
							}
							attributeValue = StringUtil.Substring( predicate, index, end + 1 ).Trim();
						}
						else
							attributeName = StringUtil.Substring( predicate, 1 ).Trim();
						if ( !matchSelf )
						{
							result = FirstChild();
							for ( ; result != null; result = result._nextSibling )
							{
								if ( result.MatchesName( step )
									&& result.HasElementValue( attributeName, attributeValue ) )
									break;
							}
						}
						else if ( !HasElementValue( attributeName, attributeValue ) )
							return null;
					}
					else if ( predicate.StartsWith( "last()", System.StringComparison.Ordinal ) )
					{
						// "last()" alone selects the last matching child; "last()-1" steps back
						// one more match.
						end = 0;
						if ( ( index = predicate.IndexOf( "-", System.StringComparison.Ordinal ) ) > -1 )
						{
							string offset = StringUtil.Substring( predicate, index + 1 ).Trim();
							if ( IsNumeric( offset ) )
								end = ParseNumber( offset );
							else
								return null;
						}
						// Unlike the other predicates this always searches children, even with
						// matchSelf, though that result is replaced by this node below.
						result = LastChild();
						for ( ; result != null; result = result._previousSibling )
						{
							if ( result.MatchesName( step ) )
							{
								if ( end == 0 )
									break;
								end--;
							}
						}
					}
					else //we have the nth case now
					{
						string fieldName = "";
						string fieldValue = "";
						if ( ( index = predicate.IndexOf( "=", System.StringComparison.Ordinal ) ) > 0 )
						{
							fieldName = StringUtil.Substring( predicate, 0, index ).Trim();
							index++;
							end = predicate.Length - 1;

							char quote = predicate[end];
							if ( quote == '"' || quote == '\'' )
							{
								while ( index <= end && predicate[index] == quote )
									index++;
							}
							quote = predicate[end];
							if ( quote == '"' || quote == '\'' )
							{
								while ( end >= index && predicate[end] == quote )
									end--;
							}
							fieldValue = StringUtil.Substring( predicate, index, end + 1 ).Trim();
						}
						else
						{
							fieldName = predicate.Trim();
							// No value is passed, so "name" alone only requires the element
							// to exist.
							fieldValue = null;
						}
						if ( !matchSelf )
						{
							result = FirstChild();
							for ( ; result != null; result = result._nextSibling )
							{
								if ( result.MatchesName( step )
									&& result.HasElement( fieldName, fieldValue ) )
									break;
							}
						}
						else if ( !HasElement( fieldName, fieldValue ) )
							return null;
					}
				}
				else if ( !matchSelf )
				{
					result = FirstChild();
					for ( ; result != null; result = result._nextSibling )
					{
						if ( result.MatchesName( step ) )
							break;
					}
				}
			}
			// With matchSelf the node itself is always the result of this step, whatever the
			// predicate search found.
			if ( matchSelf )
				result = this;
			// Resolution stops at the first step that finds nothing, returning null.
			if ( path.HasMoreTokens()
				&& result != null )
				return result.ResolvePath( path, false );
			return result;
		}

		/**
		 * Returns a fully qualified name for this node.  This concatenates the
		 * qualified name from the parent, and appends a unique ID for this node
		 * at the hierarchical depth.  The unique ID is similar to the XPath then.
		 */
		public virtual string GetPath()
		{
			if ( _parent != null )
				return _parent.BuildPath( this );
			return "";
		}

		/**
		 * Generate a qualified name for the given child of this node: this node's
		 * path followed by the child's name and its position among the children
		 * of the same name.
		 */
		protected internal string BuildPath( EdiNode child )
		{
			string path = GetPath();
			int position = 0;
			string name = child.NodeName();
			// The position counts only earlier siblings with the same name, e.g. the third child
			// when it is the second "REF" yields ".../REF[2]".
			for ( EdiNode current = FirstChild(); current != null; current = current.GetNextSibling() )
			{
				if ( StringUtil.EqualsIgnoreCase( name, current.NodeName() ) )
					position++;
				if ( (Object)current == (Object)child )
					return path + "/" + name + "[" + position + "]";
			}
			// A node not found among the children adds nothing to its parent's path.
			return path;
		}

		private static bool IsNumeric( string text )
		{
			// An empty string passes as numeric.
			for ( int length = text.Length, i = 0; i < length; i++ )
			{
				if ( !char.IsDigit( text[i] ) )
					return false;
			}
			return true;
		}

		// Turn a numeric string into a real integer.
		private static int ParseNumber( string text )
		{
			int value = 0;
			for ( int length = text.Length, i = 0; i < length; i++ )
				value = value * 10 + ( text[i] - '0' );
			return value;
		}

	}
}
