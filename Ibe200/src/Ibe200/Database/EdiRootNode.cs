using System;
namespace Ibe200.Database
{
	/// <summary>
	/// This EDINode implementation represents the root of the document tree.
	/// </summary>
	internal class EdiRootNode : EdiContainerNode
	{
		// the ID given to any EDI root node.
		private const string RootName = "root";

		/*
		 * Identifying methods and variables.
		 */

		public override string NodeName()
		{
			// The root has no name and so adds no segment to a path; it matches only the literal
			// step "root".
			return "";
		}

		public override string NodeValue()
		{
			return "";
		}

		public override int NodeType()
		{
			return 6;
		}

		public override SegmentGroup GetRecord()
		{
			return null;
		}

		/// <summary>
		/// Unlike other nodes, an empty step or "*" does not match the root.
		/// </summary>
		public override bool MatchesName(string name)
		{
			return RootName.Equals( name );
		}
	}
}
