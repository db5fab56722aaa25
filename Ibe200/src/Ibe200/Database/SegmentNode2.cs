/*
 * Subclass of EdiTranslator that calls SetComponentType(4) in its constructor and again after
 * base.ResetAll(), so a reset keeps component type 4.
 */
using System.ComponentModel;			// designer
using System.Collections;			// ArrayList

namespace Ibe200.Database {
	/// <summary>
	///		GISBSenderMessageHeaderList
	/// </summary>
	internal class SegmentNode2 : EdiTranslator {
		public SegmentNode2(object owner, object context) : base(owner, context) {	
			SetComponentType(4);
		}

		public override void ResetAll() {
			base.ResetAll();
			SetComponentType(4);
		}
	}
}
