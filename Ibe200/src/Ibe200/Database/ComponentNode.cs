/*
 * Subclass of EdiWriter whose constructor passes owner and context to the base class and then
 * calls SetMode(5).
 */
using System.ComponentModel;			// designer
using System.Collections;			// ArrayList

namespace Ibe200.Database {
	/// <summary>
	///		GISBSenderPartHeaderList
	/// </summary>
	internal class ComponentNode : EdiWriter {
		public ComponentNode(object owner, object context) : base(owner, context) {	
			SetMode(5);
		}
	}
}
