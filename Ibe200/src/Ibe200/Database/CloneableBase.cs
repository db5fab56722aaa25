/*
 * Gives derived types a shallow Clone plus overridable description and copy hooks that do nothing
 * by default.
 */
using System;
namespace Ibe200.Database
{
	internal abstract class CloneableBase : ReferenceBase, ICloneable
	{
		public virtual object Clone()
		{
			// Shallow copy: reference fields stay shared with the original.
			return MemberwiseClone();
		}

		public override bool Equals(object other)
		{
			return base.Equals(other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public virtual string GetDescription()
		{
			return null;
		}

		public virtual void AssignFrom(CloneableBase source)
		{
		}

		protected CloneableBase()
		{
		}
	}
}
