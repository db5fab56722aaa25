using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Velderen.Communications;

using Velderen.LORVENIA.Common;

namespace Velderen.LORVENIA.Common
{
		/// <summary>
		/// Each task call takes either an identifier or a name in one string parameter.
		/// </summary>
		public interface IDicomService
		{
			/// <summary>
			/// Checks if service can be accessed
			/// </summary>
			/// <returns>The TimeSpan representation of UtcNow()-DateTime.Max</returns>
			TimeSpan PingService();

			/// <summary>
			/// Gets information about service.
			/// </summary>
			/// <returns>Service Info</returns>
			ServiceInfo GetServiceInfo();

			/// <summary>
			/// Gets information about service tasks
			/// </summary>
			/// <returns>List of task info</returns>
			List<TaskInfo> GetTasks();

			/// <summary>
			/// Executes a task
			/// </summary>
			/// <param name="taskIdOrName">Task identifier or name</param>
			void StartTask(string taskIdOrName);

			/// <summary>
			/// Executes a task and waits synchronously until is terminated
			/// </summary>
			/// <param name="taskIdOrName">Task identifier or name</param>
			/// <param name="timeout">Seconds to wait. If zero waits indefinitely</param>
			void StartTaskSynch(string taskIdOrName, int timeout);

			/// <summary>
			/// Executes a task and passes additional properties
			/// </summary>
			/// <param name="taskIdOrName">Task identifier or name</param>
			/// <param name="props">Name-Value properties to pass to task. If null does not pass any properties</param>
			void StartTask(string taskIdOrName, Hashtable props);

			/// <summary>
			/// Executes a task and waits synchronously until is terminated and passes additional properties
			/// </summary>
			/// <param name="taskIdOrName">Task identifier or name</param>
			/// <param name="props">Name-Value properties to pass to task. If null does not pass any properties</param>
			/// <param name="timeout">Seconds to wait. If zero waits indefinitely</param>
			Hashtable StartTaskSynch(string taskIdOrName, Hashtable props, int timeout);

			/// <summary>
			/// Gets a file from a path on service
			/// </summary>
			/// <param name="path">The file's path</param>
			/// <returns>The stream of requested file</returns>
			Stream GetFile(string path);

			/// <summary>
			/// Gets the endpoints.
			/// </summary>
			/// <returns>A list of EndPoints</returns>
			IList<EndPoint> GetEndpoints();

			/// <summary>
			/// Gets the messaging URI.
			/// </summary>
			string GetMessagingUri();

			/// <summary>
			/// Gets the flow instance identifier.
			/// </summary>
			Guid? GetFlowInstanceId(string flowId);

		}
}
