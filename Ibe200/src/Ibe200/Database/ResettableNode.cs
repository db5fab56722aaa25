/*
 * Sets component type 0 on construction and again after every base ResetAll.
 */
using System.Net.Sockets;


namespace Ibe200.Database
{
	class ResettableNode : EdiTranslator
	{
		public ResettableNode(object owner, object context) : base(owner, context)
		{
			SetComponentType(0);
		}
		
		public override void ResetAll()
		{
			base.ResetAll();
			SetComponentType(0);
		}
	}
}
