using System;

namespace Ibe200.Database
{
	/// <summary>
	/// A segment entry of a message structure, with its nested segments.
	/// </summary>
	internal class SegmentDef: CloneableBase
	{
		private String _tag; //omSegment Tag
		private int _minOccurs; //min
		private int _maxOccurs; //max
		/// <summary>
		/// The list stays null until the first child is added, so callers check HasChildren before
		/// calling GetChildren.
		/// </summary>
		private Core.ObjectList _children = null; //A list of SegmentDef objects.

		public String GetTag() {
		  return _tag;
		}
		public void SetTag( String omTag) {
		  _tag = omTag;
		}

		public int GetMinOccurs() {
		  return _minOccurs;
		}
		public void SetMinOccurs( int nMin) {
		  _minOccurs = nMin;
		}

		public int GetMaxOccurs() {
		  return _maxOccurs;
		}
		public void SetMaxOccurs( int nMax) {
		  _maxOccurs = nMax;
		}
			
		public Core.ObjectList GetChildren() {
			return _children;
		}
		
		public void AddChild( SegmentDef omLoop ) {
		  if (_children == null) {
				_children = new Core.ObjectList();
		  }
		  _children.Add( omLoop );
		}

		public bool HasChildren()
		  {
				return (_children != null && _children.Size() > 0);
		  }
	}
}
