using System;
using System.Collections;

using Velderen.TaskScheduler.Collections;
using Velderen.TaskScheduler.Enumerations;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// Values handed to an action and back. It is serializable because actions may pass it to
	/// another AppDomain; the object a synchronous caller waits on stays behind.
	/// </summary>
	[Serializable]
	public class ActionContext
	{
		private Hashtable properties = new Hashtable();
		private string subscription;
		[NonSerialized]
		private object syncObject;
		private TaskExecution currentTaskExecutionType;

		/// <summary>
		/// Never null: a null value (a caller that passes no properties) gives an empty table.
		/// </summary>
		public Hashtable Properties
		{
			get { return properties; }
			set { properties = value ?? new Hashtable(); }
		}

		public string Subscription
		{
			get { return subscription; }
			set { subscription = value; }
		}

		public object SyncObject
		{
			get { return syncObject; }
			set { syncObject = value; }
		}

		public TaskExecution CurrentTaskExecutionType
		{
			get { return currentTaskExecutionType; }
			set { currentTaskExecutionType = value; }
		}

		/// <summary>
		/// A copy with its own property table, so an action's changes reach the task context only
		/// when they are copied back.
		/// </summary>
		public ActionContext Clone()
		{
			ActionContext context = (ActionContext)MemberwiseClone();
			context.properties = new Hashtable(properties);
			return context;
		}

		/// <summary>
		/// Sets each named value of an action definition into Properties, replacing a value of the
		/// same name.
		/// </summary>
		public void ApplyProperties(NameValueCollection values)
		{
			if (values == null)
				return;

			foreach (NamedValue value in values)
			{
				properties[value.Name] = value.Value;
			}
		}
	}
}
