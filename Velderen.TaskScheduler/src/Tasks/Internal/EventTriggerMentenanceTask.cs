using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Triggers;

namespace Velderen.TaskScheduler.Tasks.Internal
{
	/// <summary>
	/// Internal task that switches the events of a ManagedEventTrigger on or off when it runs.
	/// </summary>
	internal class EventTriggerMentenanceTask : Task
	{
		private ManagedEventTrigger trigger;
		private bool enable;

		public EventTriggerMentenanceTask(ManagedEventTrigger trigger)
		{
			this.trigger = trigger;
		}

		public bool Enable
		{
			get { return enable; }
			set { enable = value; }
		}

		public override void Run(ActionContext context)
		{
			trigger.EnableFireEvents(enable);
		}
	}
}
