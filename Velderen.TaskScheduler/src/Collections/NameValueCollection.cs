/*
 * Keeps NamedValue entries in an ArrayList and adds a lookup by name on top of the typed index
 * access.
 */
using System;
using System.Collections;

namespace Velderen.TaskScheduler.Collections
{
	/// <summary>
	/// <see cref="NameValueCollection"/> class provides type-safe collection for the <see cref="NamedValue"/> instances.
	/// </summary>
	[Serializable]
	public class NameValueCollection : ArrayList
	{
		#region Members

		public NamedValue Add(NamedValue obj)
		{
			base.Add(obj);
			return obj;
		}

		public NamedValue Add()
		{
			return Add(new NamedValue());
		}

		public void Insert(int index, NamedValue obj)
		{
			base.Insert(index, obj);
		}

		public void Remove(NamedValue obj)
		{
			base.Remove(obj);
		}

		public new NamedValue this[int index]
		{
			get => (NamedValue) base[index];
            set => base[index] = value;
        }

		/// <summary>
		/// Searches entries in order and uses the first whose Name equals the key, so duplicate
		/// names hide later ones. Reading a missing name gives null, while writing one appends a
		/// new entry.
		/// </summary>
		public String this[String name]
		{
			get
			{
				foreach (NamedValue value in this)
				{
					if (value.Name == name)
						return value.Value;
				}

				return null;
			}
			set
			{
				foreach (NamedValue namedValue in this)
				{
					if (namedValue.Name == name)
					{
						namedValue.Value = value;
						return;
					}
				}

				NamedValue val = Add();
				val.Name = name;
				val.Value = value;
			}
		}

		#endregion
	}
}
