/*
 * Raises one instrumentation event built from the Message, SeverityLevel and Tag context
 * properties.
 */
using System;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
	[ActionType(Id = "GenerateWMIEventAction", Name = "Generate WMI event")]
	public class GenerateWMIEventAction : IActionHandler
	{
		private string tag;
		private string message;
		private string severityLevel;

		[ActionProperty]
		public string Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		[ActionProperty]
		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		[ActionProperty]
		public string SeverityLevel
		{
			get { return severityLevel; }
			set { severityLevel = value; }
		}

		public void FireAction(ActionContext context)
		{
			Message = context.Properties["Message"] != null ? context.Properties["Message"].ToString() : string.Empty;
			// SeverityLevel has no null check. Its text is parsed by name into TraceEventType
			// below: "Warning" maps to TraceEventType.Warning, and an unknown name makes
			// Enum.Parse throw ArgumentException.
			SeverityLevel = context.Properties["SeverityLevel"].ToString();
			Tag = context.Properties["Tag"] != null ? context.Properties["Tag"].ToString() : string.Empty;

			ActivityEvent newEvent = new ActivityEvent();
			newEvent.Message = Message;
			// An empty or missing Tag is sent as null rather than as an empty string.
			newEvent.Tag = Tag != string.Empty ? Tag : null;
			newEvent.TraceEventType = (System.Diagnostics.TraceEventType)Enum.Parse(typeof(System.Diagnostics.TraceEventType), SeverityLevel);

			InstrumentationUtils.FireManagementInstrumentation(newEvent);			
		}
	}
}
