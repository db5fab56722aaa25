/*
 * Groups a count that starts at zero with a new record list and text buffer.
 */
using System;

namespace Ibe200.Database
{
	internal class CounterState : CloneableBase
	{
		public int Count;
		public Core.ObjectList Records = new Core.ObjectList();
		public TextBuffer Buffer = new TextBuffer();

		public CounterState()
		{
			Count = 0;
		}
	}
}
