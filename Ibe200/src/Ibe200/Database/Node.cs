/*
 * Node keeps a long value in its own field when _C7A is null, otherwise at _MtD + 8 through _C7A.
 */
#nullable disable
namespace Ibe200.Database
{
	internal class Node : RecordBase
	{
		private long _value;

		public Node(PageSource e, int o)
			: base(e, o)
		{
		}

		public Node()
		{
		}

		public long ReadValue()
		{
			if (_C7A == null)
			{
				return _value;
			}
			return _C7A._RSc(_MtD + 8);
		}

		public void WriteValue(long e)
		{
			if (_C7A == null)
			{
				_value = e;
			}
			else
			{
				_C7A._Wce(_MtD + 8, e);
			}
		}

		public static PageRef CreateRef(Node e)
		{
			return new PageRef(e._C7A, e._MtD);
		}

		public int Advance(int e)
		{
			// Each step adds 12, so Advance(2) from 0 returns 24.
			_MtD += e * 12;
			return _MtD;
		}
	}
}
