/*
 * Downloads files from an FTP server into a local folder, then either renames each source file on
 * the server into a move folder or deletes it. FireAction copies its settings from the context
 * properties into the public properties and opens one FTPClientnsoftware session. It lists the
 * remote entries matching FileName and handles them one at a time, writing each to a .tmp file
 * before giving it its final local name. GetLocalPath rejects any local target that resolves
 * outside OutPath, and MoveToDestDir places the finished file. The local paths written are passed
 * on in the context's FileNames entry, and outcomes are reported through both the logger and
 * instrumentation events.
 */
using System;
using System.Management;
using TaskScheduler = Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.Communications;
using System.IO;
using Velderen.Common.FileSystem;
using System.Collections.Generic;
namespace Velderen.LORVENIA.Common.TaskActions
{
	[ActionType(Id = "FTPGetAction", Name = "DATUM FTP Get Action")]
	public class FTPGetAction : IActionHandler
	{
		#region constants
		/// <summary>
		/// Used as a string to decide whether FileName and the listed names carry an extension, and
		/// whether a remote name gets its timestamp before the extension or at the end.
		/// </summary>
		const char FILE_EXTENSION_SEPARATOR = '.';
		/// <summary>
		/// Timestamp pattern added to remote names when RenameWithDateOnFTPServer is set, down to
		/// milliseconds.
		/// </summary>
		const string DATE_EXTENSION_FORMAT = "yyyy_MM_dd_HH_mm_ss_fff";
		#endregion

		#region Fields
		/// <summary>
		/// Created anew by each FireAction call and used by it for login, listing, download,
		/// rename, delete and close.
		/// </summary>
		IFTPClient ftpClient;

		/// <summary>
		/// Internal, so code in the same assembly can replace the proxy the constructor sets; every
		/// event FireAction raises goes through it.
		/// </summary>
		internal IInstrumentationUtils instrumentationUtils;
		#endregion

		#region Public Properties

		[ActionProperty]
		public string Hostname { get; set; }

		[ActionProperty]
		public string Username { get; set; }

		[ActionProperty]
		public string Password { get; set; }
		
		[ActionProperty]
		public string InPath { get; set; }

		[ActionProperty]
		public string OutPath { get; set; }

		[ActionProperty]
		public string FileName { get; set; }

		[ActionProperty]
		public int Port { get; set; }

		/// <summary>
		/// When true each downloaded remote file is renamed into MovePath; when false it is deleted
		/// from the server.
		/// </summary>
		[ActionProperty]
		public bool Sposta { get; set; }

		/// <summary>
		/// Prefixed to the remote name exactly as configured when moving, so it must end with the
		/// server's path separator; the trailing '/' is stripped only for the listing comparison.
		/// </summary>
		[ActionProperty]
		public string MovePath { get; set; }

		[ActionProperty]
		public bool Binary { get; set; }

		[ActionProperty]
		public bool UseListDirectoryLong { get; set; }

		#endregion

		[ActionProperty]
		public bool RenameWithDateOnFTPServer { get; set; }

		/// <summary>
		/// When true (the default if the key is absent) the temp file is placed through
		/// MoveToDestDir with FileAction.Overwrite; when false RenameWithAppendOnLocalServer
		/// decides.
		/// </summary>
		[ActionProperty]
		public bool RenameWithOverwrite { get; set; }

		/// <summary>
		/// Read only when RenameWithOverwrite is false: true hands the move to FileSystemHelper
		/// with AppendCurrentTime, while false uses File.Move, which throws if the target already
		/// exists.
		/// </summary>
		[ActionProperty]
		public bool RenameWithAppendOnLocalServer { get; set; }

		/// <summary>
		/// Collects the final local path of each file placed, for the context's FileNames entry.
		/// </summary>
		List<string> outputFile = new List<string>();
		string taskName = string.Empty;

		public FTPGetAction()
		{
			instrumentationUtils = new InstrumentationUtilsProxy();
		}

		public void FireAction(ActionContext context)
		{
			// One event object serves every error and the final summary; each use overwrites
			// Message and TraceEventType before firing.
			CommunicationEvent newEvent = new CommunicationEvent();
			Logger.WriteInfo(string.Format("Starting task DATUM FTP Get Action"));

			// Each setting is copied only when the key exists with a non-null value; otherwise the
			// property keeps its current value, except Binary, RenameWithOverwrite and
			// UseListDirectoryLong, which fall back to true.
			if (context.Properties.ContainsKey("Hostname") && context.Properties["Hostname"] != null)
				Hostname = context.Properties["Hostname"].ToString();

			if (context.Properties.ContainsKey("Username") && context.Properties["Username"] != null)
				Username = context.Properties["Username"].ToString();

			if (context.Properties.ContainsKey("Password") && context.Properties["Password"] != null)
				Password = context.Properties["Password"].ToString();

			if (context.Properties.ContainsKey("InPath") && context.Properties["InPath"] != null)
				InPath = context.Properties["InPath"].ToString();

			if (context.Properties.ContainsKey("OutPath") && context.Properties["OutPath"] != null)
				OutPath = context.Properties["OutPath"].ToString();

			if (context.Properties.ContainsKey("FileName") && context.Properties["FileName"] != null)
				FileName = context.Properties["FileName"].ToString();

			// int.Parse and bool.Parse run outside any try block, so a malformed Port or flag
			// value throws FormatException out of FireAction before any connection is made.
			if (context.Properties.ContainsKey("Port") && context.Properties["Port"] != null)
				Port = int.Parse(context.Properties["Port"].ToString());

			if (context.Properties.ContainsKey("Sposta") && context.Properties["Sposta"] != null)
				Sposta = bool.Parse(context.Properties["Sposta"].ToString());

			if (context.Properties.ContainsKey("MovePath") && context.Properties["MovePath"] != null)
				MovePath = context.Properties["MovePath"].ToString();

			if (context.Properties.ContainsKey("Binary") && context.Properties["Binary"] != null)
				Binary = bool.Parse(context.Properties["Binary"].ToString());
			else
				Binary = true;
				
			if (context.Properties.ContainsKey("RenameWithDateOnFTPServer") && context.Properties["RenameWithDateOnFTPServer"] != null)
				RenameWithDateOnFTPServer = bool.Parse(context.Properties["RenameWithDateOnFTPServer"].ToString());
			
			if (context.Properties.ContainsKey("RenameWithOverwrite") && context.Properties["RenameWithOverwrite"] != null)
				RenameWithOverwrite = bool.Parse(context.Properties["RenameWithOverwrite"].ToString());
			else
				RenameWithOverwrite = true;

			if (context.Properties.ContainsKey("RenameWithAppendOnLocalServer") && context.Properties["RenameWithAppendOnLocalServer"] != null)
				RenameWithAppendOnLocalServer = bool.Parse(context.Properties["RenameWithAppendOnLocalServer"].ToString());

			if (context.Properties.ContainsKey("DatumTaskName") && context.Properties["DatumTaskName"] != null)
				taskName = context.Properties["DatumTaskName"].ToString();

			if (context.Properties.ContainsKey("UseListDirectoryLong") && context.Properties["UseListDirectoryLong"] != null)
				UseListDirectoryLong = bool.Parse(context.Properties["UseListDirectoryLong"].ToString());
			else
				UseListDirectoryLong = true;

			Logger.WriteInfo(taskName + " Loading Parameters completed");
			System.Diagnostics.Debug.WriteLine(taskName + " Loading Parameters completed");
			
			// The client gets InPath as its remote folder and the task name; Binary and
			// UseListDirectoryLong are set on it before Login.
			this.ftpClient = new FTPClientnsoftware(Hostname, InPath, Username, Password, Port, 10000, taskName);
			this.ftpClient.LocalBinaryMode = Binary;
			this.ftpClient.LocalUseListDirectoryLong = UseListDirectoryLong;
			string message;

			try
			{
				// A failed login raises an Error event and returns at once, so no listing is
				// fetched and the context's FileNames is left untouched.
				this.ftpClient.Login();
				message = string.Format("Login successful for user [{0}] in to the server [{1}]:[{2}]", Username, Hostname, Port);
				Logger.WriteInfo(message + " - Task " + taskName);
				System.Diagnostics.Debug.WriteLine(message + " - Task " + taskName);
			}
			catch (Exception exc)
			{
				message = string.Format("FTP Downloads for user [{0}] in the server [{1}]:[{2}] not terminate. FTP error is: [{3}]", Username, Hostname, Port, exc.Message);
				newEvent.Message = message;
				newEvent.TraceEventType = System.Diagnostics.TraceEventType.Error;
				instrumentationUtils.FireManagementInstrumentation(newEvent);

				Logger.WriteInfo(newEvent.Message + " - Task " + taskName);
				System.Diagnostics.Debug.WriteLine(message + " - Task " + taskName);
				return;
			}
			//// recupero la lista dei file
			string[] nfile;
			try
			{
				// FileName is handed to the client as the listing filter; a listing failure also
				// ends the action without setting FileNames.
				nfile = this.ftpClient.GetFileList(FileName);
				Logger.WriteInfo("Recovered the list of files on FTP server. Task " + taskName + ".");
				System.Diagnostics.Debug.WriteLine("Recovered the list of files on FTP server. Task " + taskName + ".");
			}
			catch (Exception exc)
			{
				message = string.Format("FTP Downloads for user [{0}] in the server [{1}]:[{2}] not terminate. FTP error in List File Retrive is: [{3}]. Task [{4}].", Username, Hostname, Port, exc.Message, taskName);
				newEvent.Message = message;
				newEvent.TraceEventType = System.Diagnostics.TraceEventType.Error;
				instrumentationUtils.FireManagementInstrumentation(newEvent);
				Logger.WriteInfo(newEvent.Message + " - Task " + taskName);
				System.Diagnostics.Debug.WriteLine(newEvent.Message + " - Task " + taskName);
				return;
			}
			
			// A trailing '/' is dropped so the move folder can be compared with the bare names in
			// the listing, e.g. "done/" becomes "done".
			string mp = MovePath;
			
			if (!string.IsNullOrEmpty(mp))
				if (mp.EndsWith("/"))
					mp = mp.Substring(0, mp.Length - 1);
			foreach (string loop in nfile)
			{
				// Skips the move folder's own entry. Then, when FileName contains a '.', only
				// entries containing one are taken: with "*.csv" a listed "archive" is passed
				// over, while with "*" every entry is taken.
				if (loop != (mp ?? string.Empty))
					if (!FileName.Contains(FILE_EXTENSION_SEPARATOR.ToString()) || loop.Contains(FILE_EXTENSION_SEPARATOR.ToString()))
					{
						// Each file has its own try block, so a failure with one file raises an
						// Error event and the loop goes on to the next.
						try
						{
							// Both paths go through GetLocalPath, so a listed name such as "..\x"
							// throws here and the file is skipped before anything is downloaded.
							string filePath = GetLocalPath(OutPath, loop);
							string tmpPath = GetLocalPath(OutPath, loop + ".tmp");
							// The download lands in name.tmp first; the final name appears only
							// after Download has returned.
							this.ftpClient.Download(loop, tmpPath, false, Binary);
							if (RenameWithOverwrite)
							{
								MoveToDestDir(tmpPath, filePath, FileAction.Overwrite);
							}
							else
							{
								if (RenameWithAppendOnLocalServer)
									FileSystemHelper.MoveFile(tmpPath, filePath, FileAction.AppendCurrentTime);
								else
									File.Move(tmpPath, filePath);
							}
							// The path is recorded right after the local placement and before the
							// server-side rename or delete, so it stays in the list even if that
							// step fails.
							outputFile.Add(filePath);
							if (Sposta)
							{
								// A failed rename is caught here and reported, the remote file is
								// left in place, and the loop continues.
								try
								{
									string nomefile = loop;
									// Example: "data.csv" becomes "data_" + timestamp + ".csv"; a
									// name without a '.' just gets "_" + timestamp appended.
									if (RenameWithDateOnFTPServer)
									{
										string tmp = nomefile;
										if (nomefile.Contains(FILE_EXTENSION_SEPARATOR.ToString()))
										{
											tmp = Path.GetFileNameWithoutExtension(nomefile);
											string ext = Path.GetExtension(nomefile);
											nomefile = tmp + "_" + DateTime.Now.ToString(DATE_EXTENSION_FORMAT) + ext;
										}
										else
											nomefile = tmp + "_" + DateTime.Now.ToString(DATE_EXTENSION_FORMAT);
									}

									string fileNameDest = MovePath + nomefile;
									ftpClient.RenameRemoteFile(loop, fileNameDest);
								}
								catch (Exception exc)
								{
									message = string.Format("FTP Rename for user [{0}] in the server [{1}]:[{2}] not terminate. FTP error is: [{3}]", Username, Hostname, Port, exc.Message);
									newEvent.Message = message;
									newEvent.TraceEventType = System.Diagnostics.TraceEventType.Error;
									instrumentationUtils.FireManagementInstrumentation(newEvent);

									Logger.WriteInfo(newEvent.Message + " - Task " + taskName);
								}
							}
							else
							{
								// Without a move the server copy is removed; a failure here falls
								// to the outer handler after the local file has already been
								// placed.
								this.ftpClient.DeleteRemoteFile(loop);
							}

						}
						catch (Exception exc)
						{
							message = string.Format("FTP Downloads for user [{0}] in the server [{1}]:[{2}] not terminate. FTP error is: [{3}]. Task [{4}].", Username, Hostname, Port, exc.Message, taskName);
							newEvent.Message = message;
							newEvent.TraceEventType = System.Diagnostics.TraceEventType.Error;
							instrumentationUtils.FireManagementInstrumentation(newEvent);
							Logger.WriteInfo(newEvent.Message + " - " + taskName);
						}
					}
			}

			// The summary is raised as an Information event even when some files failed, since
			// each failure was reported on its own.
			message = string.Format("FTP Downloads are successful for user [{0}] in the server [{1}]:[{2}]. [{3}] files downloaded. Task [{4}].", Username, Hostname, Port, nfile.GetLength(0).ToString(), taskName);
			if (Sposta)
			{
				message += "The file are moved also in the path [" + MovePath + "] of the server. Task [" + taskName + "].";
			}

			newEvent.Message = message;
			newEvent.TraceEventType = System.Diagnostics.TraceEventType.Information;
			instrumentationUtils.FireManagementInstrumentation(newEvent);
			Logger.WriteInfo(newEvent.Message + " - Task " + taskName);

			// The list is handed to the next action before Close, so a failure while closing does
			// not lose it.
			context.Properties["FileNames"] = outputFile.ToArray();
			try { this.ftpClient.Close(); } catch (Exception exc)
			{
				message = string.Format("FTP Downloads for user [{0}] in the server [{1}]:[{2}] not terminate. FTP error is: [{3}]. Task [{4}].", Username, Hostname, Port, exc.Message, taskName);
				newEvent.Message = message;
				newEvent.TraceEventType = System.Diagnostics.TraceEventType.Error;
				instrumentationUtils.FireManagementInstrumentation(newEvent);
				Logger.WriteInfo(newEvent.Message + " - Task " + taskName);
			}
		}

		/// <summary>
		/// Resolves OutPath (the current directory when empty) and the combined target to full
		/// paths, and throws IOException unless the target lies under OutPath plus a separator,
		/// compared case-insensitively. For OutPath "C:\in", "a.txt" gives "C:\in\a.txt" and
		/// passes, while "..\a.txt" resolves to "C:\a.txt" and throws. The returned value is the
		/// plain combination of the unchanged baseFolder and name, not the resolved full path.
		/// </summary>
		private static string GetLocalPath(string baseFolder, string name)
		{
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
			// The added separator stops a sibling such as "C:\input" from passing as a child of
			// "C:\in".
			string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
			if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				throw new IOException(string.Format("File name [{0}] resolves outside the local folder [{1}].", name, baseFolder));
			return Path.Combine(baseFolder, name);
		}

		/// <summary>
		/// This moves the file when the destination is absent; otherwise it copies over it with the
		/// given FileAction and removes the downloaded copy.
		/// </summary>
		private static void MoveToDestDir(string fromPath, string toPath, FileAction fileAction)
		{
			if (!File.Exists(toPath))
			{
				FileSystemHelper.MoveFile(fromPath, toPath, fileAction);
			}
			else
			{
				FileSystemHelper.CopyFile(fromPath, toPath, fileAction, false);
				File.Delete(fromPath);
			}
		}

	}
}
