using System.Collections;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	/// <summary>Enumerates a raw list, handing out each item through a converter.</summary>
	internal class WrappingEnumerator : IEnumerator
	{
		private readonly IEnumerator inner;
		private readonly ObjectConverter convert;

		public WrappingEnumerator(IEnumerator inner, ObjectConverter convert)
		{
			this.inner = inner;
			this.convert = convert;
		}

		public object Current
		{
			get { return inner.Current == null ? null : convert(inner.Current); }
		}

		public bool MoveNext()
		{
			return inner.MoveNext();
		}

		public void Reset()
		{
			inner.Reset();
		}
	}
}
