/*
 * A named group that keeps an ordered list mixing segment references and nested groups, with a
 * repeat count that starts at 1.
 */
using Core;

namespace Ibe200.Database
{
	internal class RepeatGroup : NamedItem
	{
		private int groupCount;
		private Core.ObjectList members = new Core.ObjectList();
		
		public RepeatGroup()
		{
			groupCount = 1;
			ResetDepth('\x0001');
		}
		
		public int GetGroupCount()
		{
			return groupCount;
		}
		
		public void SetGroupCount(int value)
		{
			groupCount = value;
		}
		
		public Core.ObjectList GetMembers()
		{
			return members;
		}
		
		public void AddMember(SegmentRef value)
		{
			members.Add(value);
		}
		
		public void AddGroup(RepeatGroup value)
		{
			members.Add(value);
		}
		
		/// <summary>
		/// Acts only when the group has two or more members and the first is a SegmentRef: that
		/// member becomes mandatory, and a group with an empty name takes its name.
		/// </summary>
		public void MarkFirstMember()
		{
			if (members.Size() > 1)
			{
				object first = members.Get(0);
				if (first is SegmentRef)
				{
					((SegmentRef) first).SetMandatory(true);
					if (GetName().Length == 0)
					{
						SetName(((SegmentRef) first).GetName());
					}
				}
			}
		}
	}
}
