/*
 * Presents an IList of NativeValidationErrorDetail objects as a typed list of
 * ValidationErrorDetail wrappers. Reads pass each stored item through Wrap, and writes pass values
 * through Unwrap, so the inner list keeps holding NativeValidationErrorDetail objects. Every
 * mutating member first checks the readOnly flag and throws NotSupportedException when it is set.
 * Counts, sizes and synchronization members forward to the inner list. Both enumerators receive
 * the same Wrap converter.
 */
using Ibe200.Database;
using Core;
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.IPWorksEDI
{
    public sealed class ValidationErrorDetailList : ICloneable, IList<ValidationErrorDetail>, ICollection<ValidationErrorDetail>, IEnumerable<ValidationErrorDetail>, IEnumerable, IList, ICollection
    {
        /// <summary>
        /// The list is held, not copied, so changes made here land in the IList given to the
        /// constructor, and changes made there show up here.
        /// </summary>
        private IList m_List;
        /// <summary>
        /// Set once by the constructor and never changed; Clone carries it to the copy.
        /// </summary>
        private bool readOnly;
        internal ValidationErrorDetailList(IList list, bool readOnly)
        {
            m_List = list;
            this.readOnly = readOnly;
        }
        public void Add(ValidationErrorDetail value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.Add(UnwrapHelper(value));
        }
        public bool Contains(ValidationErrorDetail value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(ValidationErrorDetail value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        public void Insert(int index, ValidationErrorDetail value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.Insert(index, UnwrapHelper(value));
        }
        /// <summary>
        /// Contains is tested first because IList.Remove reports nothing. The result says whether
        /// the value was present, and only its first match is removed.
        /// </summary>
        public bool Remove(ValidationErrorDetail value)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            bool removed = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return removed;
        }
        /// <summary>
        /// Copying starts at index and stops quietly when either the list or the array runs out, so
        /// a short array receives only the leading items. Items from the typed enumerator are
        /// already ValidationErrorDetail objects, and WrapHelper returns those unchanged.
        /// </summary>
        public void CopyTo(ValidationErrorDetail[] array, int index)
        {
            IEnumerator enm = this.GetEnumerator();
            while (enm.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enm.Current), index++); }
        }
        public IEnumerator<ValidationErrorDetail> GetEnumerator()
        {
            return new ValidationErrorDetailEnumerator(m_List.GetEnumerator(), new ObjectConverter(ValidationErrorDetailList.Wrap));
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
        /// A ValidationErrorDetail passes through unchanged. Anything else is cast to
        /// NativeValidationErrorDetail, so an item of another type throws InvalidCastException.
        /// Each call builds a new ValidationErrorDetail, so two reads of one index give distinct
        /// wrapper objects.
        /// </summary>
        private static Object Wrap(Object o)
        {
            if (o is ValidationErrorDetail) { return o; }
            else { return new ValidationErrorDetail((NativeValidationErrorDetail)o); }
        }
        /// <summary>
        /// Mirrors Wrap: a raw NativeValidationErrorDetail is stored as is, and any other value
        /// must be a ValidationErrorDetail whose Unwrap supplies the object to store.
        /// </summary>
        private static Object Unwrap(Object o)
        {
            if (o is NativeValidationErrorDetail) { return o; }
            else { return ((ValidationErrorDetail)o).Unwrap(); }
        }
        /// <summary>
        /// Null is kept as null in both directions, so null entries read back as null and null can
        /// be searched for without reaching the casts.
        /// </summary>
        private Object WrapHelper(Object o)
        {
            if (o == null) { return null; }
            return ValidationErrorDetailList.Wrap(o);
        }
        private Object UnwrapHelper(Object o)
        {
            if (o == null) { return null; }
            return ValidationErrorDetailList.Unwrap(o);
        }
        #endregion

        #region ICollection Members
        public int Count
        {
            get { return m_List.Count; }
        }
        int ICollection<ValidationErrorDetail>.Count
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
        /// Adds a clone of each detail, so the two lists share no ValidationErrorDetail objects.
        /// Each Add checks the read-only flag, so a read-only target throws at the first item,
        /// while an empty source adds nothing.
        /// </summary>
        public void AddRange(ValidationErrorDetailList coll)
        {
            foreach (ValidationErrorDetail o in coll) { this.Add((ValidationErrorDetail)o.Clone()); }
        }
        public void Clear()
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.Clear();
        }
        void ICollection<ValidationErrorDetail>.Clear()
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
        bool ICollection<ValidationErrorDetail>.IsReadOnly
        {
            get { return this.IsReadOnly; }
        }
        
        public void RemoveAt(int index)
        {
            if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
            m_List.RemoveAt(index);
        }
        void IList<ValidationErrorDetail>.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }
        void IList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }
        #endregion

        #region IList<ValidationErrorDetail> Members
        
        public ValidationErrorDetail this[int index]
        {
            get { return (ValidationErrorDetail)WrapHelper(m_List[index]); }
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
            return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectConverter(ValidationErrorDetailList.Wrap));
        }
        #endregion
        #region ICloneable Members
        /// <summary>
        /// Makes a deep copy: each item is cloned, unwrapped back to its stored form and gathered
        /// into a new ObjectList, and the copy keeps this list's read-only setting.
        /// </summary>
        public object Clone()
        {
            ObjectList list = new ObjectList();
            for (int i = 0; i < Count; i++) { list.Add(UnwrapHelper(this[i].Clone())); }
            return new ValidationErrorDetailList(list, this.readOnly);
        }

        #endregion
    }
}
