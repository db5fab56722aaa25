/*
 * Presents an IList of RepeatingElement objects as a typed list of EDIElement wrappers. Reads pass
 * each stored item through Wrap, and writes pass values through Unwrap, so the inner list keeps
 * holding RepeatingElement objects. Every mutating member first checks the readOnly flag and
 * throws NotSupportedException when it is set. Counts, sizes and synchronization members forward
 * to the inner list. Both enumerators receive the same Wrap converter.
 */
using Ibe200.Database;
using Core;
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.IPWorksEDI
{
    public sealed class EDIElementList : ICloneable, IList<EDIElement>, ICollection<EDIElement>, IEnumerable<EDIElement>, IEnumerable, IList, ICollection
    {
        /// <summary>
        /// The list is held, not copied, so changes made here land in the IList given to the
        /// constructor.
        /// </summary>
        private IList m_List;
        /// <summary>
        /// Set once by the constructor and never changed; Clone carries it to the copy.
        /// </summary>
        private bool readOnly;
        internal EDIElementList(IList list, bool readOnly)
        {
            m_List = list;
            this.readOnly = readOnly;
        }
        public void Add(EDIElement value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.Add(UnwrapHelper(value));
        }
        public bool Contains(EDIElement value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(EDIElement value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        public void Insert(int index, EDIElement value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.Insert(index, UnwrapHelper(value));
        }
        /// <summary>
        /// Contains is tested first because IList.Remove reports nothing. The result says whether
        /// the value was present, and only its first match is removed.
        /// </summary>
        public bool Remove(EDIElement value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            bool removed = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return removed;
        }
        /// <summary>
        /// Copying starts at index and stops quietly when either the list or the array runs out, so
        /// a short array receives only the leading items. Items from the typed enumerator are
        /// already EDIElement objects, and WrapHelper returns those unchanged.
        /// </summary>
        public void CopyTo(EDIElement[] array, int index)
        {
            IEnumerator enm = this.GetEnumerator();
            while (enm.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enm.Current), index++); }
        }
        public IEnumerator<EDIElement> GetEnumerator()
        {
            return new EDIElementEnumerator(m_List.GetEnumerator(), new ObjectConverter(EDIElementList.Wrap));
        }
        public int Add(object value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            return m_List.Add(UnwrapHelper(value));
        }
        public bool Contains(object value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }
        public int IndexOf(object value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        public void Insert(int index, object value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.Insert(index, UnwrapHelper(value));
        }
        object IList.this[int index]
        {
            get { return WrapHelper(m_List[index]); }
            set
            {
                if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
                m_List[index] = UnwrapHelper(value);
            }
        }
        public void Remove(object value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.Remove(UnwrapHelper(value));
        }
        /// <summary>
        /// Uses the same early-stop rule as the typed CopyTo, but reads the inner list directly and
        /// wraps each raw item here.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            IEnumerator enm = m_List.GetEnumerator();
            while (enm.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enm.Current), index++); }
        }

        #region Helpers
        /// <summary>
        /// An EDIElement passes through unchanged. Anything else is cast to RepeatingElement, so an
        /// item of another type throws InvalidCastException. Each call builds a new EDIElement, so
        /// two reads of one index give distinct wrapper objects.
        /// </summary>
        private static Object Wrap(Object o)
        {
            if (o is EDIElement) { return o; }
            else { return new EDIElement((RepeatingElement)o); }
        }
        /// <summary>
        /// Mirrors Wrap: a raw RepeatingElement is stored as is, and any other value must be an
        /// EDIElement whose Unwrap supplies the object to store.
        /// </summary>
        private static Object Unwrap(Object o)
        {
            if (o is RepeatingElement) { return o; }
            else { return ((EDIElement)o).Unwrap(); }
        }
        /// <summary>
        /// Null is kept as null in both directions, so null entries read back as null and null can
        /// be searched for without reaching the casts.
        /// </summary>
        private Object WrapHelper(Object o)
        {
            if (o == null) { return null; }
            return EDIElementList.Wrap(o);
        }
        private Object UnwrapHelper(Object o)
        {
            if (o == null) { return null; }
            return EDIElementList.Unwrap(o);
        }
        #endregion

        #region ICollection Members
        public int Count
        {
            get { return m_List.Count; }
        }
        int ICollection<EDIElement>.Count
        {
            get { return this.Count; }
        }
        int ICollection.Count
        {
            get { return this.Count; }
        }
        public bool IsSynchronized
        {
            get { return m_List.IsSynchronized; }
        }
        public object SyncRoot
        {
            get { return m_List.SyncRoot; }
        }
        /// <summary>
        /// Adds a clone of each element, so the two lists share no EDIElement objects. Each Add
        /// checks the read-only flag, so a read-only target throws at the first item, while an
        /// empty source adds nothing.
        /// </summary>
        public void AddRange(EDIElementList coll)
        {
            foreach (EDIElement o in coll) { this.Add((EDIElement)o.Clone()); }
        }
        public void Clear()
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.Clear();
        }
        void ICollection<EDIElement>.Clear()
        {
            this.Clear();
        }
        void IList.Clear()
        {
            this.Clear();
        }
        public bool IsFixedSize
        {
            get { return m_List.IsFixedSize; }
        }
        public bool IsReadOnly
        {
            get { return readOnly; }
        }
        bool IList.IsReadOnly
        {
            get { return this.IsReadOnly; }
        }
        bool ICollection<EDIElement>.IsReadOnly
        {
            get { return this.IsReadOnly; }
        }
        
        public void RemoveAt(int index)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.RemoveAt(index);
        }
        void IList<EDIElement>.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }
        void IList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }
        #endregion

        #region IList<EDIElement> Members
        
        public EDIElement this[int index]
        {
            get { return (EDIElement)WrapHelper(m_List[index]); }
            set
            {
                if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
                m_List[index] = UnwrapHelper(value);
            }
        }
        #endregion
        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectConverter(EDIElementList.Wrap));
        }
        #endregion
        #region ICloneable Members
        /// <summary>
        /// Makes a deep copy: each item is cloned, unwrapped back to its stored form and gathered
        /// into a new ObjectList.
        /// </summary>
        public object Clone()
        {
            ObjectList list = new ObjectList();
            for (int i = 0; i < Count; i++) { list.Add(UnwrapHelper(this[i].Clone())); }
            return new EDIElementList(list, this.readOnly);
        }

        #endregion
    }
}
