/*
 * Defines an event source whose Start and Stop overrides are empty. It carries only the settings
 * inherited from EventSource, which RemoteEventSourceConfiguration fills in.
 */
using System.Xml.Serialization;

using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Logging.Formatters;
using Velderen.Monitor.Common.EventData;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Velderen.Communications.Directory;
using System.Threading;
using Velderen.Common.Logging;
using Velderen.Monitor.Common.Utilities;

namespace Velderen.Monitor.Model.Events
{
	public class RemoteEventSource : EventSource
	{

		public override void Start()
		{
		}

		public override void Stop()
		{
		}
	}
}
