/*
 * Forwards owner and context to its base class, then sets mode 1.
 */
namespace Ibe200.Database
{
	class DecimalFieldNode : ValidationErrorRecorder
	{
		public DecimalFieldNode(object owner, object context) : base(owner, context)
		{
			SetMode(1);
		}
	}
}
