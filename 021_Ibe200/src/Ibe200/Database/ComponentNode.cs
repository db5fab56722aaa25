using System.ComponentModel;			// designer
using System.Collections;			// ArrayList

namespace Ibe200.Database {
	/// <summary>
	///		GISBSenderPartHeaderList
	/// </summary>
	internal class ComponentNode : EdiWriter {
		/// <summary>
		/// Calls _Faf(5) for every new instance.
		/// </summary>
		public ComponentNode(object owner, object context) : base(owner, context) {	
			_Faf(5);
		}
	}
}
