/*
 * Adapts a non-generic enumerator over stored items to IEnumerator<DirEntry>, converting each item
 * through the converter that the owning list supplies whenever Current is read. MoveNext and Reset
 * pass straight to the inner enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	public class DirEntryEnumerator : IEnumerator<DirEntry>
	{
        private IEnumerator m_Enumerator;
        private ObjectConverter Wrap;
		internal DirEntryEnumerator(IEnumerator enumerator, ObjectConverter wrap)
		{
            m_Enumerator = enumerator;
            Wrap = wrap;
		}

        #region IEnumerator Members
        protected object WrapHelper(object o)
        {
            if (o == null) { return null; }
            return this.Wrap(o);
        }
        #endregion
        #region IEnumerator<DirEntry> Members
        public DirEntry Current
        {
            // The converter runs on every read, so reading Current twice converts the item twice.
            // Null items stay null and skip the converter.
            get { return (DirEntry)WrapHelper(m_Enumerator.Current); }
        }
        object IEnumerator.Current
        {
            get { return WrapHelper(m_Enumerator.Current); }
        }

        public bool MoveNext()
        {
            return m_Enumerator.MoveNext();
        }

        public void Reset()
        {
            m_Enumerator.Reset();
        }
        #endregion
        public  void Dispose()
        {
            m_Enumerator = null;
        }
	}
}
