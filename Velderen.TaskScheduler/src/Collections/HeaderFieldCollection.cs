/*
 * Wraps ArrayList so header fields can be added, inserted, removed and read back as HeaderField
 * without casts at the call site.
 */
using System;
using System.Collections;
using Velderen.TaskScheduler.Actions;

namespace Velderen.TaskScheduler.Collections
{
	/// <summary>
	/// <see cref="HeaderFieldCollection"/> class provides type-safe collection for the <see cref="HeaderField"/> instances.
	/// </summary>
	[Serializable]
	public class HeaderFieldCollection : ArrayList
	{
		#region Members

		public HeaderField Add(HeaderField obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends a new empty HeaderField and returns it so the caller can fill it in place.
		/// </summary>
		public HeaderField Add()
		{
			return Add(new HeaderField());
		}

		public void Insert(int index, HeaderField obj)
		{
			base.Insert(index, obj);
		}

		public void Remove(HeaderField obj)
		{
			base.Remove(obj);
		}

		public new HeaderField this[int index]
		{
			get => (HeaderField) base[index];
            set => base[index] = value;
        }

		#endregion
	}
}
