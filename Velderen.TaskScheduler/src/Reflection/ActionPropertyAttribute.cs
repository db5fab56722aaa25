using System;

namespace Velderen.TaskScheduler.Reflection
{
	/// <summary>
	/// Marks a handler property that is written into the task definition as a named value and
	/// handed back to the handler through ActionContext.Properties.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class ActionPropertyAttribute : Attribute
	{
	}
}
