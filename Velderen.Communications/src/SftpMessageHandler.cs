/*
 * Uploads local files to an SFTP server for a binding, with no support for sending messages,
 * listening or receiving. SendFile and SendFileNoAppend each build a new client from the binding,
 * log in and run the upload inside a retry loop that counts down from binding.Retry and waits
 * binding.Delay seconds between tries. Zip files can be unpacked into a temporary directory and
 * uploaded one entry at a time. Upload, UploadNoAppend and the zip helpers use the sftpClient
 * field, so they work only after a send method has created the client and logged in.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using Velderen.Common.Instrumentation;


namespace Velderen.Communications
{
    /// <summary>
    /// Both send methods replace the sftpClient field on every call, so one instance holds one live
    /// client at a time.
    /// </summary>
    public class SftpMessageHandler : IMessageHandler, IDisposable
    {
        private const string AUTHENTICATION_TYPE_PASSWORD = "Password";
        /// <summary>
        /// Chosen whenever binding.Password is null or empty.
        /// </summary>
        private const string AUTHENTICATION_TYPE_CERTIFICATE = "Certificato";

        private Node node = null;
		private ISFTPClient sftpClient;

		/// <summary>
		/// Fills the capabilities shared by every instance: no practical size limit and file
		/// sending enabled.
		/// </summary>
		static SftpMessageHandler()
		{
			_capabilities = new HandlerCapabilites();
			_capabilities.MaxMessageSize = Int64.MaxValue;
			_capabilities.CanSendFiles = true;
		}

		public bool Send(Binding binding, IMessage message)
		{
			// Only file transfer is offered by this handler.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns true on success and rethrows the last exception once every try has failed. A
		/// Retry of 3 with three failures logs "try 1 of 3", "try 2 of 3" and "try 3 of 3", then
		/// throws.
		/// </summary>
		public bool SendFile(Binding binding, DicomAddress destnode, string file, string filename)
		{
			FileInfo sendfileInfo = new FileInfo(file);

			// The rename applies only when preprocessing is on and both patterns are set. An empty
			// result from the pattern helper keeps the caller's name.
			if (binding.PreProcess && !string.IsNullOrEmpty(binding.FileNamePattern) && !string.IsNullOrEmpty(binding.RenamePattern))
			{
				string fileProcessed = Velderen.Common.FileSystem.FileSystemHelper.ComputeFileNameOnPattern(filename, binding.FileNamePattern, binding.RenamePattern);
				if (!string.IsNullOrEmpty(fileProcessed))
				{
					filename = fileProcessed;
				}
			}

			// When no name is given, the remote name falls back to the local file's own name.
			string remotePath = string.IsNullOrEmpty(filename) ? sendfileInfo.Name : filename;
			
			// The IP address is preferred and the host name is used only when it is null.
			string serverIPAddress = binding.EndPoint.Node.IPAddress ?? binding.EndPoint.Node.HostName;
			string initialDirectory = binding.UploadPath;
			int serverPort = binding.Port;
			int timeout = binding.ListenTimeout;
			string authMechanism = null;
			if (!string.IsNullOrEmpty(binding.Password))
				authMechanism = AUTHENTICATION_TYPE_PASSWORD;
			else
				authMechanism = AUTHENTICATION_TYPE_CERTIFICATE;
			
			string message = string.Format("Inizializzazione sftpClient serverIPAddress: {0}, binding.FileAction: {1}", serverIPAddress, binding.FileAction);
			Velderen.Common.Logging.Logger.WriteInfo(message);

			// Only the client is created here. Login happens inside the loop, so each retry logs
			// in again.
			sftpClient = new SFTPClientnsoftware(serverIPAddress, binding.Username, binding.Password, initialDirectory, 
				serverPort, authMechanism, timeout, binding.CertificatePath, false, false, null);

			// A Retry of zero or less still makes one try.
			int retry = Math.Max(binding.Retry, 1);

			while (retry > 0)
			{
				try
				{
					sftpClient.Login();

					Velderen.Common.Logging.Logger.WriteInfo("Connected to SFTP server");

					// The zip check uses the extension of the remote name after any rename, not
					// the local path.
					if (binding.DecompressZipFiles && Path.GetExtension(remotePath).Equals(".zip", StringComparison.OrdinalIgnoreCase))
					{
						HandleZipFile(file, binding);
					}
					else
					{
						Upload(binding, file, remotePath);
					}
					
					sftpClient.Close();
					// A negative counter ends the loop after a successful upload.
					retry = -1;
				}
				catch (Exception e)
				{
					// A failure while closing is swallowed so it cannot replace the exception
					// being handled.
					try { sftpClient.Close(); } catch { }

					string errMessage = string.Format("try {0} of {1} - SFTP Error: {2}", binding.Retry - retry + 1, binding.Retry, e);

					SendExceptionEvent(e, errMessage);

					// The counter at 1 means this was the last try, so the exception is rethrown.
					// Otherwise a warning is logged, the counter drops and the thread sleeps Delay
					// × 1000 ms.
					if (retry > 1)
					{
						Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry logEntry = new Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry();
						logEntry.Message = errMessage;
						logEntry.Categories.Add("Trace");
						logEntry.Severity = System.Diagnostics.TraceEventType.Warning;
						logEntry.ExtendedProperties.Add("Filename", file);
						logEntry.ExtendedProperties.Add("RemotePath", remotePath);
						Velderen.Common.Logging.Logger.Write(logEntry);

						retry--;

						if (binding.Delay > 0)
							Thread.Sleep(binding.Delay * 1000);
					}
					else
						throw;
				}
			}

			return true;
		}

		/// <summary>
		/// Unlike SendFile, a login failure is logged and rethrown at once without a retry, and the
		/// client gets a timeout of 0. Only upload failures are retried.
		/// </summary>
		public bool SendFileNoAppend(Binding binding, DicomAddress destnode, string localFilePath, string remoteName)
		{
			string serverIPAddress = binding.EndPoint.Node.IPAddress ?? binding.EndPoint.Node.HostName;
			string initialDirectory = binding.UploadPath;
			int serverPort = binding.Port;
			int timeout = 0;

			string authMechanism = null;
			if (!string.IsNullOrEmpty(binding.Password))
				authMechanism = AUTHENTICATION_TYPE_PASSWORD;
			else
				authMechanism = AUTHENTICATION_TYPE_CERTIFICATE;
			sftpClient = new SFTPClientnsoftware(serverIPAddress, binding.Username, binding.Password, initialDirectory, 
				serverPort, authMechanism, timeout, binding.CertificatePath, false, false, null);

			int retry = Math.Max(binding.Retry, 1);

			while (retry > 0)
			{
				try
				{
					sftpClient.Login();

					Velderen.Common.Logging.Logger.WriteInfo("Connected to SFTP server");
				}
				catch (Exception e)
				{
					string message = "Error connecting to SFTP server " + e.Message; 
					Velderen.Common.Logging.Logger.WriteError(message);

					throw e;
				}

				try
				{
					// The zip check here uses the local path's extension.
					if (binding.DecompressZipFiles && Path.GetExtension(localFilePath).Equals(".zip", StringComparison.OrdinalIgnoreCase))
					{
						HandleZipFileNoAppend(localFilePath, binding);
					}
					else
					{
						UploadNoAppend(binding, localFilePath, remoteName);
					}
					
					retry = -1;
				}
				catch (Exception e)
				{
					// The retry numbering follows the same formula as in SendFile.
					string message = string.Format("try {0} of {1} - SFTP Error: {2}", binding.Retry - retry + 1, binding.Retry, e);

					SendExceptionEvent(e, message);

					if (retry > 1)
					{
						Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry logEntry = new Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry();
						logEntry.Message = message;
						logEntry.Categories.Add("Trace");
						logEntry.Severity = System.Diagnostics.TraceEventType.Warning;
						logEntry.ExtendedProperties.Add("Filename", localFilePath);
						logEntry.ExtendedProperties.Add("RemotePath", remoteName);
						Velderen.Common.Logging.Logger.Write(logEntry);

						retry--;

						if (binding.Delay > 0)
							Thread.Sleep(binding.Delay * 1000);
					}
					else
					{
						// On the last failed try the connection is closed, ignoring any close
						// error, before the rethrow.
						try { sftpClient.Close(); } catch { }
						throw;
					}
				}

				// Runs after a success and after every retried failure. A retried failure
				// therefore disconnects, and the next pass of the loop logs in again.
				try
				{
					sftpClient.Close();

					Velderen.Common.Logging.Logger.WriteInfo("Disconnected from SFTP server");
				}
				catch (Exception e)
				{
					string message = "Error closing connection to SFTP server " + e.Message;  
					Velderen.Common.Logging.Logger.WriteError(message);

					throw e;
				}
			}

			return true;
		}

		private void HandleZipFile(string file, Binding binding)
		{
			using (Velderen.Common.Helpers.TempDirectory tempDir = new Velderen.Common.Helpers.TempDirectory())
			{
				// Each entry is extracted into the temporary directory, overwriting files with the
				// same name. The directory lives only for this using block, so every upload must
				// finish inside it.
				string[] filesDecompressed = Velderen.Common.Helpers.ZipFileHelper.DecompressWithObFileSupport(file, tempDir.DirectoryPath, Velderen.Common.FileSystem.FileAction.Overwrite);
				foreach (string fileDecompressed in filesDecompressed)
				{
					Upload(binding, fileDecompressed, Path.GetFileName(fileDecompressed));
				}
			}
		}

		private void HandleZipFileNoAppend(string file, Binding binding)
		{
			using (Velderen.Common.Helpers.TempDirectory tempDir = new Velderen.Common.Helpers.TempDirectory())
			{
				string[] filesDecompressed = Velderen.Common.Helpers.ZipFileHelper.DecompressWithObFileSupport(file, tempDir.DirectoryPath, Velderen.Common.FileSystem.FileAction.Overwrite);
				// Each extracted file is first moved locally to its name plus ".tmp". It is then
				// sent through Upload, not UploadNoAppend, under its original file name.
				foreach (string fileDecompressed in filesDecompressed)
				{
					string newName = fileDecompressed + ".tmp";
					File.Move(fileDecompressed, newName);

					Upload(binding, newName, Path.GetFileName(fileDecompressed));
				}
			}
		}

        public void Listen(Binding binding)
        {
            // Neither listening nor receiving is supported by this handler.
            throw new Exception("The method or operation is not implemented.");
        }

        public IMessage Receive(Binding binding, int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Initialize(NameValueCollection config)
        {
            
        }

        public event MessageReceivedEventHandler MessageReceived;

        public void Dispose()
        {
        }

		static HandlerCapabilites _capabilities;
        public HandlerCapabilites Capabilities
        {
            get { return _capabilities; }
        }

        public Node Node
        {
            get { return node; }
            set { node = value; }
        }

		/// <summary>
		/// Needs a logged-in sftpClient. By default it uploads to remoteName + ".tmp" and then
		/// renames the file on the server, so the final name appears only once the transfer is
		/// complete.
		/// </summary>
		private void Upload(Binding binding, string localFilePath, string remoteName)
		{
			string remoteTempName = null;
			bool skipTempExtension = binding.SkipTempExtension;

			FileInfo fi = new FileInfo(localFilePath);
			// A missing local file throws before any remote call.
			if (!fi.Exists)
			{
				throw new ApplicationException("Impossibile trovare il file temporaneo " + localFilePath);
			}

			string message = string.Format("binding.FileAction: {0} (SftpMessageHandler.Upload)", binding.FileAction);
			Velderen.Common.Logging.Logger.WriteInfo(message);

			// With Skip, the remote folder is listed for files sharing the name without its
			// extension. If remoteName is already present, the client computes another name to
			// use.
			if (binding.FileAction == Velderen.Common.FileSystem.FileAction.Skip)
			{
				string[] files;
				try
				{
					string newFile = sftpClient.GetFileNameNoExtension(remoteName);
					files = sftpClient.GetFileList(newFile + ".*");
				}
				catch (Exception e)
				{
					Velderen.Common.Logging.Logger.WriteError("Error retrieving files in folder on remote server: " + e.Message);
					throw;
				}
				if (files != null)
					if(sftpClient.CheckFileNameInList(files, remoteName))
					{
						string rename = sftpClient.ComputeFileNameForRename(files, remoteName);
						remoteName = rename;
					}
			}

			try
			{
				Velderen.Common.Logging.Logger.WriteInfo(string.Format("Starting uploading file {0} on SFTP server...", remoteName));

				// CreateTimestamp always uploads straight to the final name, with no temporary
				// name and no rename.
				if (binding.FileAction == Velderen.Common.FileSystem.FileAction.CreateTimestamp)
					skipTempExtension = true;

				if (!skipTempExtension)
				{
					remoteTempName = remoteName + ".tmp";
					sftpClient.Upload(fi.FullName, remoteTempName, binding.FileAction);
				}
				else
					sftpClient.Upload(fi.FullName, remoteName, binding.FileAction);
				
				if (!skipTempExtension)
				{
					// The rename is tried at most four times, five seconds apart. The counter goes
					// up both when the rename throws and when the listing afterwards shows no
					// file.
					int retry = 0;

					// These full paths appear only in the error log text.
					string remoteTempFilePath = binding.UploadPath + "/" + remoteTempName;
					string remoteFilePath = binding.UploadPath + "/" + remoteName;

					while (retry < 4)
					{
						try
						{
							sftpClient.RenameRemoteFile(remoteTempName, remoteName);

							try
							{
								string[] filenames = sftpClient.GetFileList(remoteName);
								// When the listing after the rename shows no file, the counter
								// goes up and the rename is tried again.
								if(filenames.GetLength(0) == 0)
								{
									Velderen.Common.Logging.Logger.WriteInfo("File rename did not succeed. Rename is retried");
									Thread.Sleep(5000);
									retry += 1;
									if (retry < 4)
										continue;
									// This throw is caught by the inner catch and then by the
									// outer one. There the counter is already above 3, so it is
									// rethrown.
									throw new ApplicationException("File rename did not succeed: " + remoteName);
								}
							}
							catch (Exception e)
							{
								Velderen.Common.Logging.Logger.WriteError("Error connecting to SFTP server " + e.Message);
								throw;
							}

							break;
						}
						catch (Exception e)
						{
							Velderen.Common.Logging.Logger.WriteError(string.Format("Cannot rename files {0} to {1} - Retry {2} of 3\r\n{3}", remoteTempFilePath, remoteFilePath, retry, e));
							// At counter 3 a rename exception ends the loop with a rethrow.
							if (retry < 3)
							{
								Thread.Sleep(5000);
								retry++;
							}
							else
							{
								throw;
							}
						}
					}
				}

				Velderen.Common.Logging.Logger.WriteInfo("Completed uploading file " + remoteName + " to SFTP server.");
			}
			catch (Exception e)
			{
				// Every failure in the upload or rename is logged with the local file name and
				// rethrown to the caller's retry loop.
				message = "Error uploading file " + fi.Name + " to SFTP server: " + e.Message + ".";
				Velderen.Common.Logging.Logger.WriteError(message);

				throw e;
			}
		}

		/// <summary>
		/// Always uploads with Overwrite under the local file's own name, then renames it on the
		/// server when remoteName differs.
		/// </summary>
		private void UploadNoAppend(Binding binding, string localFilePath, string remoteName)
		{
			FileInfo fi = new FileInfo(localFilePath);
			if (!fi.Exists)
			{
				throw new ApplicationException("Impossibile trovare il file temporaneo " + localFilePath);
			}

			Velderen.Common.FileSystem.FileAction action = Velderen.Common.FileSystem.FileAction.Overwrite;

			try
			{
				Velderen.Common.Logging.Logger.WriteInfo("Starting uploading file " + remoteName + " on SFTP server...");

				sftpClient.Upload(fi.FullName, fi.Name, action);
				if (fi.Name != remoteName)
				{
					string remoteFileNameParam = remoteName;
					if (!sftpClient.FileExists(remoteFileNameParam))
					{
						sftpClient.RenameRemoteFile(fi.Name, remoteFileNameParam);
					}
					else
					{
						// When the target name already exists, Overwrite deletes it before the
						// rename. Any other action appends "_" and a 17-digit local-time stamp, so
						// "a.xml" becomes "a.xml_" followed by those digits.
						if (binding.FileAction == Velderen.Common.FileSystem.FileAction.Overwrite)
						{
							sftpClient.DeleteRemoteFile(remoteName);
						}
						else
						{
							remoteFileNameParam = remoteName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
						}
						sftpClient.RenameRemoteFile(fi.Name, remoteFileNameParam);
					}
				}

				Velderen.Common.Logging.Logger.WriteInfo("Completed uploading file " + remoteName + " to SFTP server.");
			}
			catch (Exception e)
			{
				string message = "Error uploading file " + fi.Name + " to SFTP server: " + e.Message + ".";
				Velderen.Common.Logging.Logger.WriteError(message);

                throw e;
			}
		}

		/// <summary>
		/// Logs the text and the exception, raises an Error-level CommunicationEvent through the
		/// instrumentation helper, then logs the text again.
		/// </summary>
		private void SendExceptionEvent(Exception ex, string message)
		{
			CommunicationEvent instrumentationEvent = new CommunicationEvent();

			Velderen.Common.Logging.Logger.WriteError(message);
			Velderen.Common.Logging.Logger.WriteError(ex);

			instrumentationEvent.Message = message;
			instrumentationEvent.TraceEventType = System.Diagnostics.TraceEventType.Error;

			InstrumentationUtils.FireManagementInstrumentation(instrumentationEvent);

			Velderen.Common.Logging.Logger.WriteError(instrumentationEvent.Message);
		}
	}
}
