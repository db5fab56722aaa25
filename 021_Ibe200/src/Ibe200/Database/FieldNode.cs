using System.ComponentModel;			// designer
using System.Collections;			// ArrayList

namespace Ibe200.Database {
	/// <summary>
	///		GISBSenderPGPParamList
	/// </summary>
	internal class FieldNode : ValidationErrorRecorder {
		/// <summary>
		/// Calls _Faf(5) for every new instance.
		/// </summary>
		public FieldNode(object owner, object context) : base(owner, context) {	
			_Faf(5);
		}
	}
}
