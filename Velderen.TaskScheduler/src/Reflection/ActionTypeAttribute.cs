using System;

namespace Velderen.TaskScheduler.Reflection
{
	/// <summary>
	/// Marks an action handler class with its id and display name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class ActionTypeAttribute : Attribute
	{
		private string id;
		private string name;

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
	}
}
