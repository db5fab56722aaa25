/*
 * Creates a RemoteEventSource from XML settings. Only the identifier, action rules and enabled
 * flag are copied onto it; description, severity, message, tag and interval are not passed on.
 */
using System;
using System.Xml.Serialization;

using Velderen.Monitor.Common.Logging.Formatters;

namespace Velderen.Monitor.Model.Events
{
	[Serializable]
	public class RemoteEventSourceConfiguration : EventSourceConfiguration
	{

		#region IEventSourceConfiguration Members

		public override IEventSource GetEventSource()
		{
			RemoteEventSource evSrc = new RemoteEventSource();
			evSrc.Id = this.Id;
			evSrc.ActionRules = this.ActionRules;
			evSrc.Enabled = this.Enabled;
			return evSrc;
		}

		#endregion

	}
}
