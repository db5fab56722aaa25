using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using Velderen.Common.Logging;
using Velderen.Common.FileSystem;
using Velderen.TaskScheduler.Tasks;

namespace Velderen.TaskScheduler.Providers
{
	/// <summary>
	/// <see cref="XmlTaskServiceProvider"/> class is a XML-based <see cref="TaskServiceProvider"/> instance.
	/// </summary>
	public class XmlTaskServiceProvider : TaskServiceProvider
	{
		/// <summary>
		/// Holds the list from the most recent successful load; a failed load returns whatever this
		/// already held.
		/// </summary>
		private List<Task> tasks;

		/// <summary>
		/// Initializes the provider.
		/// </summary>
		/// <param name="name">The friendly name of the provider.</param>
		/// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
		public override void Initialize(string name, NameValueCollection config)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			// A missing name falls back to the provider's own type name before the base class sees
			// it.
			if (String.IsNullOrEmpty(name))
				name = "XmlTaskServiceProvider";

			if (String.IsNullOrEmpty(config["description"])) 
			{
				// Remove first so an empty description entry is replaced rather than given a
				// second value.
				config.Remove("description");
				config.Add("description", "XmlTaskServiceProvider provider");
			}

			// initialize the abstract base class
			base.Initialize(name, config);

			if (!String.IsNullOrEmpty(config["enabled"])) 
			{
				// Only a case-insensitive "false" disables the provider; any other non-empty value
				// leaves Enabled as it was.
				if (String.Compare(config["enabled"], Boolean.FalseString, true) == 0) 
				{
					Enabled = false;
				}

				// Consumed keys are removed so the unrecognized-attribute check below only sees
				// leftovers.
				config.Remove("enabled");
			}

			// "filePath" is tried through the helper first; the lowercase "filepath" is used as
			// given, only when the first yields nothing.
			FileName = FileSystemHelper.GetLocalFilePath(config["filePath"]);			
			if (String.IsNullOrEmpty(FileName))
			{
				FileName = config["filepath"];
			}

			if (String.IsNullOrEmpty(FileName))
				throw new ProviderException("Missing File Path attribute");

			// Both spellings are removed whichever one supplied the path, so neither is reported
			// as unrecognized.
			config.Remove("filePath");
			config.Remove("filepath");

			// make sure we have nothing left in the NameValueCollection
			if (config.Count > 0) 
			{
				// Only the first leftover key is reported; a null or empty key lets the remaining
				// entries pass.
				string key = config.GetKey(0);
				if (!String.IsNullOrEmpty(key))
					throw new ProviderException("Unrecognized attribute: " + key);
			}
		}

		/// <summary>
		/// Loads tasks from the specified source.
		/// </summary>
		/// <returns>Returns a generic list of the <see cref="Velderen.TaskScheduler.Tasks.Task"/> instances.</returns>
		public override List<Task> LoadTasks()
		{
			if (!Enabled) 
			{
				Logger.WriteWarning("XmlTaskServiceProvider provider disabled!");
				// Callers get null, not an empty list, while the provider is disabled.
				return null;
			}

			XmlSerializer serializer = new XmlSerializer(typeof (List<Task>));
			try 
			{
				using (StreamReader reader = new StreamReader(FileName)) 
				{
					tasks = serializer.Deserialize(reader) as List<Task>;
				}
			} 
			catch (Exception exception) 
			{
				// Errors are logged and swallowed, so a missing or malformed file returns the
				// previously loaded list, or null if none.
				Logger.WriteError("Cannot deserialize tasks.", exception);
			}

			return tasks;
		}

		/// <summary>
		/// Loads tasks from the specified source.
		/// </summary>
		/// <param name="overrideTasks">Specifies whether provider needs to override the already loaded tasks.</param>
		/// <returns>Returns a generic list of the <see cref="Task"/> instances.</returns>
		public override List<Task> LoadTasks(bool overrideTasks)
		{
			// The flag is ignored; every call rereads the file.
			return LoadTasks();
		}

		/// <summary>
		/// Saves the specified generic list of the <see cref="Task"/> instances to the specified data source.
		/// </summary>
		/// <param name="tasks">A generic list of the <see cref="Task"/> instances.</param>
		public override void SaveTasks(List<Task> tasks)
		{
			if (!Enabled) 
			{
				Logger.WriteWarning("XmlTaskServiceProvider provider disabled!");
				return;
			}

			XmlSerializer serializer = new XmlSerializer(typeof(List<Task>));
			string tempFileName = FileName + ".tmp";
			try 
			{
				// Tasks are written to a temporary file first, which then replaces the original, so a
				// failure part-way leaves the existing file intact and the error is passed on.
				using (StreamWriter writer = new StreamWriter(tempFileName)) 
				{
					serializer.Serialize(writer, tasks);
				}
				if (File.Exists(FileName))
					File.Replace(tempFileName, FileName, null);
				else
					File.Move(tempFileName, FileName);
			}
			catch (Exception exception) 
			{
				Logger.WriteError("Cannot serialize tasks.", exception);
				throw;
			}
		}
	}
}
