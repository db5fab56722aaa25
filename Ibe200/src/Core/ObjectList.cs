using System.Collections;

namespace Core
{
	/// <summary>
	/// Growable list of objects that the engine uses everywhere a vector is needed; the public
	/// list wrappers see it as an IList. Indexes are zero based.
	/// </summary>
	public partial class ObjectList : ArrayList
	{
		public ObjectList()
		{
		}

		public ObjectList(int capacity) : base(capacity)
		{
		}

		public object Get(int index)
		{
			return this[index];
		}

		public int Size()
		{
			return Count;
		}

		public void InsertAt(object item, int index)
		{
			Insert(index, item);
		}

		public void SetAt(object item, int index)
		{
			this[index] = item;
		}

		/// <summary>
		/// Shrinking drops the items at the end; growing appends nulls.
		/// </summary>
		public void SetSize(int size)
		{
			if (size < Count)
			{
				RemoveRange(size, Count - size);
			}
			while (Count < size)
			{
				Add(null);
			}
		}

		public object LastElement()
		{
			return this[Count - 1];
		}
	}
}
