/*
 * Forwards owner and context to its base class, then sets mode 1.
 */
using System.Net.Sockets;


namespace Ibe200.Database
{
	class TextFieldNode : EdiWriter
	{
		public TextFieldNode(object owner, object context) : base(owner, context)
		{
			SetMode(1);
		}
	}
}
