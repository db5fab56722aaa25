namespace Ibe200.Database
{
	/// <summary>
	/// A node that keeps its children in a doubly linked list.
	/// </summary>
	internal class EdiContainerNode : EdiNode
	{
		// pointer to the head of the doubly linked list of this node's children
		private EdiNode _firstChild;

		// pointer to the end of the doubly linked list of this node's children
		private EdiNode _lastChild;

		// the size of the children doubly linked list
		private int _childCount;

		/**
		 * Node Navigation methods and variables
		 */
		public override int ChildCount()
		{
			return _childCount;
		}

		public override EdiNode FirstChild()
		{
			return _firstChild;
		}

		public override EdiNode LastChild()
		{
			return _lastChild;
		}

		///////////////////////////////////////////////////////////////////////
		/// Node identification methods and variables
		///////////////////////////////////////////////////////////////////////

		public override int NodeType()
		{
			return 0;
		}

		///////////////////////////////////////////////////////////
		/// Members responsible for node operations
		///////////////////////////////////////////////////////////

		public override void AppendChild(EdiNode node)
		{
			// The parent is set before linking so the new node is owned by this container once it
			// is in the list.
			node.SetParent( this );
			InsertAfter( _lastChild, node );
		}

		// a position of 1 makes the node the only child;
		// any other position appends it
		public override void InsertChild( EdiNode node, int position )
		{
			node.SetParent( this );
			// Position 1 replaces the whole list with the one node; earlier children are unlinked
			// from this container but keep their own links.
			if ( position == 1 )
			{
				_firstChild = _lastChild = node;
				_childCount = 1;
			}
			else
			{
				AppendChild( node );
			}
		}

		/**
		 * Insert the new node after the given node.
		 */
		private void InsertAfter(EdiNode previous, EdiNode node)
		{
			// The count is raised before either branch, so AddToFront must not raise it again.
			_childCount++;

			// = null means adding to the front of the (possibly empty) list
			if ( _firstChild == null || _lastChild == null || previous == null )
			{
				AddToFront( node );
				return;
			}

			// get the next node after the given node
			EdiNode next = previous.GetNextSibling();

			// add this node after the given node
			previous.SetNextSibling( node );

			// then the right node of the node we added should
			// be the node we found after the given node
			node.SetNextSibling( next );

			// if nothing follows the added node, it is the new end of the list.
			if ( next == null )
				_lastChild = node;
		}

		private void AddToFront( EdiNode node )
		{
			// size is already done.
			EdiNode first = _firstChild;
			if ( first == null )
			{
				_firstChild = _lastChild = node;
				node.SetPreviousSibling( null );
				node.SetNextSibling( null );
				return;
			}

			// SetNextSibling also sets first's back link, so the following calls only clear the
			// new head's left link.
			node.SetNextSibling( first );
			node.SetPreviousSibling( null );
			first.SetPreviousSibling( node );
			_firstChild = node;
		}

	}
}
