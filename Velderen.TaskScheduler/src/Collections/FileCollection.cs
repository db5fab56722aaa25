using System;
using System.Collections;

namespace Velderen.TaskScheduler.Collections
{
	/// <summary>
	/// <see cref="FileCollection"/> class provides type-safe collection for the <see cref="String"/> instances.
	/// </summary>
	[Serializable]
	public class FileCollection : ArrayList
	{
		#region Members

		/// <summary>
		/// Returns the added string so calls can be chained or assigned.
		/// </summary>
		public String Add(String obj)
		{
			base.Add(obj);
			return obj;
		}

		public void Insert(int index, String obj)
		{
			base.Insert(index, obj);
		}

		public void Remove(String obj)
		{
			base.Remove(obj);
		}
		
		/// <summary>
		/// Hides the base indexer to give typed reads; a non-string element set through the base
		/// type throws on the cast.
		/// </summary>
		public new String this[int index]
		{
			get => (String) base[index];
            set => base[index] = value;
        }

		#endregion
	}
}
