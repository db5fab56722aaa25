/*
 * Subclass of EdiParser2 whose constructor passes owner and context to the base class, then calls
 * SetMode(5).
 */
using System.ComponentModel;			// designer
using System.Collections;			// ArrayList

namespace Ibe200.Database {
	/// <summary>
	///		GISBSenderParamList
	/// </summary>
	internal class ElementNode : EdiParser2 {
		public ElementNode(object owner, object context) : base(owner, context) {	
			SetMode(5);
		}
	}
}
