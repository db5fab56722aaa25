/*
 * Builds name sets for field groups. A FieldGroup holds raw names, expands them on demand, and
 * owns ElementGroup2 children that it finds by id. An ElementGroup2 resolves its own set in a
 * fixed order: parent group's names, its own names (unless exclusive), extra names, then removal
 * of excluded names. Names containing a colon go through PatternExpander and may become several
 * entries. Both expanded and resolved lists are cached on first use, so name changes must come
 * before the first lookup.
 */
using System;
using Core;
namespace Ibe200.Database
{
	internal class FieldGroup : CloneableBase
	{
		private string name;
		private ObjectList expandedNames;
		private ObjectList names = new ObjectList();
		private ObjectList children = new ObjectList();
		public FieldGroup(string groupName)
		{
			name = groupName;
		}
		public string GetName()
		{
			return name;
		}
		public void AddName(string value)
		{
			names.Add(value);
			// Drops the cache so the next GetExpandedNames rebuilds it with the new name.
			expandedNames = null;
		}
		/// <summary>
		/// Builds the list once and returns the same cached list until AddName clears it. Colon
		/// names are appended in expanded form and other names as they are.
		/// </summary>
		public ObjectList GetExpandedNames()
		{
			if (expandedNames == null)
			{
				expandedNames = new ObjectList();
				for (int i = 0; i < names.Size(); i++)
				{
					string value = (string)names.Get(i);
					if (PatternExpander.ContainsColon(value))
					{
						PatternExpander.ExpandPattern(value, expandedNames);
					}
					else
					{
						expandedNames.Add(value);
					}
				}
			}
			return expandedNames;
		}
		/// <summary>
		/// A null child is ignored. Otherwise the child's owner is set first, so its ResolveNames
		/// can reach this group's names and siblings.
		/// </summary>
		public void AddChild(ElementGroup2 child)
		{
			if (child != null)
			{
				child.SetOwner(this);
				children.Add(child);
			}
		}
		public ObjectList GetChildren()
		{
			return children;
		}
		/// <summary>
		/// Linear search that returns the first child with the id, or null if none has it.
		/// </summary>
		public ElementGroup2 FindChildById(int id)
		{
			ElementGroup2 child;
			for (int i = 0; i < children.Size(); i++)
			{
				child = (ElementGroup2)children.Get(i);
				if (child.GetId() == id)
				{
					return child;
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Public-field record for one constraint. Kind 0 is matched on key and index, any other kind
	/// on pattern; both compare minValue and maxValue.
	/// </summary>
	internal class ConstraintEntry : CloneableBase
	{
		public int index = 0;
		public int minValue = 0;
		public int maxValue = 0;
		public int kind = 0;
		public string key = "";
		public string pattern = "";
		public ConstraintEntry()
		{
		}
	}
	internal class ElementGroup2 : CloneableBase
	{
		private FieldGroup owner;
		private int id;
		private int parentId;
		/// <summary>
		/// When true, own names are skipped and every expanded owner name is treated as excluded.
		/// </summary>
		private bool exclusive;
		private ObjectList names = new ObjectList();
		private ObjectList excludedNames = new ObjectList();
		private ObjectList extraNames = new ObjectList();
		/// <summary>
		/// Cache for ResolveNames. Names or constraints added after the first call do not change
		/// it.
		/// </summary>
		private ObjectList resolvedNames;
		private ObjectList constraints = new ObjectList();
		public ElementGroup2()
		{
		}
		public FieldGroup GetOwner()
		{
			return owner;
		}
		public int GetId()
		{
			return id;
		}
		public int GetParentId()
		{
			return parentId;
		}
		public bool IsExclusiveGroup()
		{
			return exclusive;
		}
		public void SetOwner(FieldGroup value)
		{
			owner = value;
		}
		public void SetId(int value)
		{
			id = value;
		}
		public void SetParentId(int value)
		{
			parentId = value;
		}
		public void SetExclusive(bool value)
		{
			exclusive = value;
		}
		public void AddName(string value, bool extra)
		{
			if (extra)
			{
				extraNames.Add(value);
			}
			else
			{
				names.Add(value);
			}
		}
		public void AddExcludedName(string value)
		{
			excludedNames.Add(value);
		}
		public void AddConstraint(ConstraintEntry constraint)
		{
			constraints.Add(constraint);
		}
		public ObjectList GetConstraints()
		{
			return constraints;
		}
		/// <summary>
		/// The cache field is set before the parent is resolved, so a cycle of parent ids stops by
		/// returning the partly built list instead of recursing forever.
		/// </summary>
		public ObjectList ResolveNames()
		{
			if (resolvedNames == null)
			{
				resolvedNames = new ObjectList();
				// Copies all of the owner's expanded names into excludedNames. That list grows
				// permanently, which has an effect only once because the result is cached.
				if (exclusive && owner != null)
				{
					AppendNames(excludedNames, owner.GetExpandedNames(), false);
				}
				// Only ids above zero name a parent, and the parent must be a sibling under the
				// same owner. Its resolved names are copied without further expansion.
				if (parentId > 0 && owner != null)
				{
					ElementGroup2 parentGroup = owner.FindChildById(parentId);
					if (parentGroup != null)
					{
						AppendNames(resolvedNames, parentGroup.ResolveNames(), false);
					}
				}
				if (!exclusive)
				{
					AppendNames(resolvedNames, names, true);
				}
				// Extra names are added even in exclusive mode, but the removal below still drops
				// any of them that are excluded or, when exclusive, belong to the owner.
				AppendNames(resolvedNames, extraNames, true);
				RemoveNames(resolvedNames, excludedNames);
			}
			return resolvedNames;
		}
		/// <summary>
		/// Returns true on the first constraint that matches. No constraints means false.
		/// </summary>
		public bool MatchesConstraint(string key, string pattern, int index, int minValue, int maxValue)
		{
			ConstraintEntry constraint;
			int i;
			if (constraints.Size() == 0)
			{
				return false;
			}
			for (i = 0; i < constraints.Size(); i++)
			{
				constraint = (ConstraintEntry)constraints.Get(i);
				if (constraint.kind == 0)
				{
					if (constraint.key.Equals(key) && constraint.index == index && constraint.minValue == minValue && constraint.maxValue == maxValue)
					{
						return true;
					}
				}
				else
				{
					// Non-zero kinds ignore key and index, so two calls differing only in those
					// fields give the same answer here.
					if (constraint.pattern.Equals(pattern) && constraint.minValue == minValue && constraint.maxValue == maxValue)
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// With expand true, colon names are expanded into the target. With false, entries are
		/// copied as they are, which suits lists that are already expanded.
		/// </summary>
		private void AppendNames(ObjectList target, ObjectList source, bool expand)
		{
			int count;
			int i;
			string value;
			string plain;
			if (expand)
			{
				count = source.Size();
				for (i = 0; i < count; i++)
				{
					value = (string)source.Get(i);
					if (PatternExpander.ContainsColon(value))
					{
						PatternExpander.ExpandPattern(value, target);
					}
					else
					{
						target.Add(value);
					}
				}
			}
			else
			{
				count = source.Size();
				for (i = 0; i < count; i++)
				{
					plain = (string) source.Get(i);
					target.Add(plain);
				}
			}
		}
		/// <summary>
		/// Removes only the first equal entry for each excluded value. If the target holds "A"
		/// twice and removed holds "A" once, one "A" stays.
		/// </summary>
		private void RemoveNames(ObjectList target, ObjectList removed)
		{
			int removedCount;
			int i;
			int targetCount;
			string value;
			int j;
			removedCount = removed.Size();
			for (i = 0; i < removedCount; i++)
			{
				targetCount = target.Size();
				value = (string)removed.Get(i);
				for (j = 0; j < targetCount; j++)
				{
					if (value.Equals(target.Get(j)))
					{
						target.RemoveAt(j);
						break;
					}
				}
			}
		}
	}
}
