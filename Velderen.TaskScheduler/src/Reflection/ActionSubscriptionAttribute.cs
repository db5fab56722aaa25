using System;

namespace Velderen.TaskScheduler.Reflection
{
	/// <summary>
	/// Marks the handler property whose value is written, as XML, into the Subscription of the
	/// task definition and handed back through ActionContext.Subscription.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class ActionSubscriptionAttribute : Attribute
	{
	}
}
