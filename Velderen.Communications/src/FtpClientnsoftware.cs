/*
 * Adapts a third-party FTP component to IFTPClient. The constructor stores the connection settings
 * and sets up the component, and each public operation logs in first when the component is not
 * connected; Login copies the current settings into it. After a command, ReadReply splits the
 * component's last reply into a numeric code in retValue and text in reply. Callers compare that
 * code with the FTP success code and throw IOException with the reply text otherwise. Directory
 * listings arrive through the OnDirList event into listFile. Stream uploads go to a .tmp name,
 * resume from whatever part of it already exists, and are renamed at the end.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Velderen.Common.Logging;
using Velderen.Licence;
using Velderen.Communications;
using Velderen.Common.FileSystem;
using System.Threading;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Collections.Generic;


namespace Velderen.Communications
{
	public class FTPClientnsoftware : IFTPClient
	{
		#region Variables
		/// <summary>
		/// Numeric code of the last reply parsed by ReadReply, or 999 when the reply could not be
		/// parsed. It holds only the latest command's result, so each check must follow its command
		/// directly.
		/// </summary>
		private int retValue;
		/// <summary>
		/// Reply text after the code, used as the IOException message.
		/// </summary>
		private string reply;
        private string logMsg;
        private bool logined;
        
		public string RemoteHost { get; set; }
		
		public string RemotePath { get; set; } = ".";

		public string RemoteUser { get; set; }

		public string RemotePass { get; set; }

		public int RemotePort { get; set; } = 21;

		public int RemoteTimeOut { get; set; } = 10000;

		private string[] listFileread;
        /// <summary>
        /// Suffix for log lines, set only when a task name is given.
        /// </summary>
        private string logTask = "";
        private nsoftware.IPWorks.Ftp clientftp;
        private string taskName = string.Empty;
	    /// <summary>
	    /// Filled by ClientFtpOnDirList during a listing and cleared at the start of each
	    /// GetFileList.
	    /// </summary>
	    private List<string> listFile = new List<string>();

		#endregion


		#region Constructors



		public FTPClientnsoftware()
		{
			RemotePort = 21;
            RemoteTimeOut = 10000;
		}
		

		/// <summary>
		/// Null or empty strings and zero numbers keep the defaults, so port 0 becomes 21 and a
		/// null path stays ".". The settings only take effect at the next Login, and the logged
		/// line leaves out the password.
		/// </summary>
		public FTPClientnsoftware(string remotehost, string remotepath, string remoteuser, string remotepass,
            int remoteport, int remotetimeout, string taskName = null)
		{
            if (!string.IsNullOrEmpty(remotehost)) { RemoteHost = remotehost; };
            if (!string.IsNullOrEmpty(remotepath)) { RemotePath = remotepath; };
            if (!string.IsNullOrEmpty(remoteuser)) { RemoteUser = remoteuser; };
            if (!string.IsNullOrEmpty(remotepass)) { RemotePass = remotepass; };
            if (remoteport != 0) { RemotePort = remoteport; };
            if (remotetimeout != 0) { RemoteTimeOut = remotetimeout; }
		    if (taskName != null)
		    {
		        this.taskName = taskName;
		        logTask = "Task [" + taskName + "].";
		    }
            Logger.WriteInfo(string.Format(@"FTP object created with the following parameters: RemoteHost: [{0}], RemotePath: [{1}], RemoteUser: [{2}], RemotePort: [{3}], Task [{4}]",
				RemoteHost, RemotePath, RemoteUser, RemotePort, taskName));
            clientftp = new nsoftware.IPWorks.Ftp();
            clientftp.RuntimeLicense = nSoftwareLicence.GetnSoftwareLicenceIPWorks();
            // Transfers start in binary mode; Download and Login may switch it later through
            // SetBinaryMode.
            clientftp.TransferMode = nsoftware.IPWorks.FtpTransferModes.tmBinary;
            // The mask set as RemoteFile in GetFileList is applied to the returned listing by the
            // component on this side.
            clientftp.Config("ApplyFileMaskLocally=true");
            clientftp.OnDirList += ClientFtpOnDirList;
		}

        private void ClientFtpOnSSLServerAuthentication(object sender, nsoftware.IPWorks.FtpSSLServerAuthenticationEventArgs e)
	    {
	        if (!e.Accept)
	        {
	            string userResponse = @"Server provided the following certificate:
Subject: " + e.CertSubject + @"
Issuer :" + e.CertIssuer + @"
The following problems have been determined for this certificate: " + e.Status + @"
Would you like to continue or cancel the connection?";
	        }
	    }

	    private void ClientFtpOnPITrail(object sender, nsoftware.IPWorks.FtpPITrailEventArgs e)
	    {

	    }

	    /// <summary>
	    /// Directories are skipped, so GetFileList returns only file names.
	    /// </summary>
	    private void ClientFtpOnDirList(object sender, nsoftware.IPWorks.FtpDirListEventArgs e)
	    {
	        if (e.IsDir)
	            return;
            listFile.Add(e.FileName);
	    }

	    public bool LocalUseSSL { get; set; }

	    public bool LocalPassiveMode { get; set; }

		public int LocalTransferTimeout { get; set; }

		public int LocalSocketTimeout { get; set; }

		/// <summary>
		/// Login switches the server to ASCII only when this is false; true keeps the binary mode
		/// set in the constructor.
		/// </summary>
		public bool LocalBinaryMode { get; set; } = true;

		public bool LocalUseListDirectoryLong { get; set; }

		#endregion


		#region External Function



		/// <summary>
		/// Sets the mask as RemoteFile, runs the listing and returns the collected names as an
		/// array. An empty array means nothing matched.
		/// </summary>
		public string[] GetFileList(string mask)
		{
            logMsg = "Start request the list file to the server. " + logTask;
            Logger.WriteInfo(logMsg);
            if (!clientftp.Connected)
            {
                Login();
            }
		    clientftp.RemoteFile = mask;
		    listFile.Clear();
		    try
		    {
		        // LocalUseListDirectoryLong picks the long listing instead of the name-only one.
		        // Both feed listFile through the same event.
		        if (!LocalUseListDirectoryLong)
                    clientftp.ListDirectory();
                else
		            clientftp.ListDirectoryLong();
		    }
		    catch (Exception e)
		    {
		        // The reply is read so that the IOException carries the server's text for the
		        // failed listing.
		        ReadReply();
		        logMsg= "Error in the request the list file to the server: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
            }		   

            // The returned array is a copy, so the next call that clears listFile does not change
            // it.
            listFileread = listFile.ToArray();
            logMsg = string.Format("List of files received from the server. [{0}] files for [{1}]. {2}", listFileread.GetLength(0), mask, logTask);
            Logger.WriteInfo(logMsg);

            logMsg = "End of file list request to the server. " + logTask;
            Logger.WriteInfo(logMsg);
            return listFileread;
		}



		/// <summary>
		/// Returns the size the server reports for fileName. A failed query throws IOException with
		/// the reply text.
		/// </summary>
		public long GetFileSize(string fileName)
		{
            logMsg = "Start request file size to the server. " + logTask;
            Logger.WriteInfo(logMsg);
            if (!clientftp.Connected)
            {
                Login();
            }

            long size = 0;            
            clientftp.RemoteFile = fileName;		    
		    try
		    {
		        size = clientftp.QueryFileSize();
		    }
		    catch (Exception e)
		    {
		        ReadReply();
		        logMsg= "Error in the request file size to the server: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
            }		   
            logMsg= "End request file size to the server. " + logTask;
            Logger.WriteInfo(logMsg);
            return size;
		}


		/// <summary>
		/// All settings are copied into the component on each call, so properties changed since the
		/// last login apply now. The SSL start mode is reset to none and set to automatic only when
		/// LocalUseSSL is true.
		/// </summary>
		public void Login()
		{
            logMsg= "Start Login to the Server. " + logTask;
            Logger.WriteInfo(logMsg);
            clientftp.User = RemoteUser;
            clientftp.Password = RemotePass;
            clientftp.RemoteHost = RemoteHost;
			clientftp.RemotePort = RemotePort;
            clientftp.SSLStartMode = nsoftware.IPWorks.FtpSSLStartModes.sslNone;			
            clientftp.Timeout = RemoteTimeOut;
            clientftp.SSLEnabled = LocalUseSSL;
            if(LocalUseSSL)
                clientftp.SSLStartMode = nsoftware.IPWorks.FtpSSLStartModes.sslAutomatic;
            if(LocalPassiveMode)
                clientftp.Passive = true;
		    try
		    {
		        // A logon exception is only logged here. The reply code and connection state read
		        // afterwards decide whether Login throws.
		        clientftp.Logon();
                if(!LocalBinaryMode)
                    SetBinaryMode(LocalBinaryMode);
            }
		    catch (nsoftware.IPWorks.IPWorksException e)
		    {
		        logMsg = string.Format("Couldn't connect to remote server. {0} Error {1} {2} .", logTask, e.Code, e.Message);
		        Logger.WriteError(logMsg);
            }		    
            ReadReply();
			// 530 is the FTP code for a rejected login; the session is closed before throwing.
			if(retValue == 530)
			{
				Close();
				logMsg= "Couldn't connect to remote server incorrect user or password: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
			}			
			if(!clientftp.Connected)
			{
				Close();
				logMsg= "Couldn't connect to remote server: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
			}
			
			//If we are here that means we are logged in
			logMsg= "Connect to remote server: [" + RemoteHost  + "]:[" +RemotePort + "]. " + logTask;
            Logger.WriteInfo(logMsg);
            //Login succeeded!

            ChDir(RemotePath);
		}			


        /// <summary>
        /// Sets the component's overwrite flag for later transfers, logging in first if needed.
        /// </summary>
        public void SetOverwrite(bool mode)
        {
            if (!clientftp.Connected)
            {
                Login();
            }
            if (mode)
            {
                clientftp.Overwrite = true;
            }
            else
            {
                clientftp.Overwrite = false;
            }
        }

        /// <summary>
        /// Sends the type change and requires reply code 200; any other code throws IOException.
        /// Login calls this only after a logon that did not throw, so the connected check here does
        /// not start a second login.
        /// </summary>
        public void SetBinaryMode(bool mode)
        {
            if (!clientftp.Connected)
            {
                Login();
            }
            string modeString;
            if (mode)
            {
                modeString = "Binary";
                clientftp.ChangeTransferMode((int)nsoftware.IPWorks.FtpTransferModes.tmBinary);
            }
            else
            {
                modeString = "Ascii";
                clientftp.ChangeTransferMode((int)nsoftware.IPWorks.FtpTransferModes.tmASCII);
            }
            ReadReply();
            if (retValue != 200)
            {
                logMsg = "Couldn't Set Transfer Mode to remote server: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
            }
            logMsg = "TransferMode change status to " + modeString + " OK. " + logTask;
            Logger.WriteInfo(logMsg);
        }


        /// <summary>
        /// The shorter overloads fill in an empty local name, no resume and binary mode.
        /// </summary>
        public void Download(string remFileName)
        {
            Download(remFileName, "", false);
        }


        public void Download(string remFileName, bool resume)
        {
            Download(remFileName, "", resume);
        }


        public void Download(string remFileName, string locFileName)
        {
            Download(remFileName, locFileName, false);
        }


        public void Download(string remFileName, string locFileName, bool resume)
        {
            Download(remFileName,locFileName,resume,true);
        }


        /// <summary>
        /// Logs in if needed and sets the transfer mode, then downloads into locFileName. It
        /// requires reply 226 or 250, the FTP codes for a completed transfer or file action.
        /// </summary>
        public void Download(string remFileName, string locFileName, bool resume, bool binary)
        {
            if (!clientftp.Connected)                
            {
                Login();
            }

            SetBinaryMode(binary);
            Logger.WriteInfo(string.Format("Downloading file {0} from {1}/{2} with binary = {3}. Task {4}",
                remFileName, RemoteHost, RemotePath, binary, taskName));
            // An empty local name reuses the remote name as the local path.
            if (locFileName.Equals(""))
            {
                locFileName = remFileName;
            }			

            // With resume, a newly created empty file has length 0, so the download starts from
            // the beginning.
            if (!File.Exists(locFileName))
            {
                Stream st = File.Create(locFileName);
                st.Close();
            }

            #region Resending
            //If we want to start off from where the file transfer stopped
            long fileLength = 0;
            clientftp.LocalFile = locFileName;
            clientftp.RemoteFile = remFileName;
            // Example: a 4096-byte local file sets StartByte to "4096", and the append-mode stream
            // adds the rest after the existing bytes. The catch only logs, and the download goes
            // ahead.
            if (resume)
            {
                FileStream fs = new FileStream(locFileName, FileMode.Append);
                clientftp.SetDownloadStream(fs);
                fileLength = fs.Length;
                if (fileLength > 0)
                {
                    try
                    {
                        clientftp.StartByte = fileLength.ToString();
                    }
                    catch (Exception)
                    {
                        Logger.WriteInfo(string.Format("Remote server may not support resuming"));
                    }
                }
            }            
            else
            {
                // Without resume, an existing local file is replaced.
                clientftp.Overwrite = true;
            } 
            #endregion
            
            clientftp.Download();
			//Read Reply
			ReadReply();
			
            if (retValue != 226 && retValue != 250)
            {
                logMsg = "Error in download: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
            }
		}
        

		/// <summary>
		/// Checks that the file exists first, so deleting a missing file does nothing and throws
		/// nothing. When the delete itself fails, reply 550 is tolerated and any other code throws
		/// IOException.
		/// </summary>
		public void DeleteRemoteFile(string fileName)
		{
			if(!clientftp.Connected)
			{
				Login();
			}

		    bool fc = FileExists(fileName);

		    try
		    {
		        if(fc)
                    clientftp.DeleteFile(fileName);
		    }
		    catch (Exception )
		    {
		        // 550 Requested action not taken. Delete may throw if file doesnt exists. Just work over it.
		        ReadReply();
                if (retValue != 550)
                {
                    logMsg = "Error in DeleteRemoteFile: [" + clientftp.LastReply + "]. " + logTask;
                    Logger.WriteError(logMsg);
                    throw new IOException(reply);
                }
            }
            
			ReadReply();
            
            // After deleting an existing file the reply must be 250. The check is skipped when the
            // file was absent.
            if (retValue != 250 && fc)
            {
                logMsg = "Error in DeleteRemoteFile: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
            }
		}
        
        /// <summary>
        /// Deletes newFileName first so the rename can replace it; a 550 reply, as for a missing
        /// target, is ignored. The rename itself must return 250.
        /// </summary>
        public void RenameRemoteFile(string oldFileName,string newFileName)
        {
            if (!clientftp.Connected)
            {
                Login();
            }
            try
            {
                clientftp.DeleteFile(newFileName);
            }
            catch (Exception)
            {
                // 550 Requested action not taken. Delete may throw if file doesnt exists. Just work over it.
                ReadReply();
                if (retValue != 550)
                {
                    logMsg = "Error in Rename Remote File: [" + clientftp.LastReply + "]. " + logTask;
                    Logger.WriteError(logMsg);
                    throw new IOException(reply);
                }
            }
            clientftp.RemoteFile = oldFileName;
		    clientftp.RenameFile(newFileName);
            ReadReply();
            if (retValue != 250)
            {
                logMsg = "Error in Rename Remote File: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
            }
       }


        /// <summary>
        /// 257 is the FTP reply for a created directory; any other code throws IOException.
        /// </summary>
        public void MkDir(string dirName)
		{
			if(!clientftp.Connected)
			{
				Login();
			}
		    clientftp.MakeDirectory(dirName);
			ReadReply();
            if (retValue != 257)
            {
                logMsg = "Error in MkDir: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
            }
		}


		/// <summary>
		/// Requires reply 250 after removing the directory.
		/// </summary>
		public void RmDir(string dirName)
		{
			if(!clientftp.Connected)
			{
				Login();
			}
		    clientftp.RemoveDirectory(dirName);
			ReadReply();
            if (retValue != 250)
            {
                logMsg = "Error in rmdir: [" + clientftp.LastReply + "]. " + logTask;
                Logger.WriteError(logMsg);
                throw new IOException(reply);
            }
		}

		
		/// <summary>
		/// "." is a no-op that sends nothing. Any other path is changed without checking the reply
		/// code.
		/// </summary>
		public void ChDir(string dirName)
		{
            if(dirName.Equals("."))
            {
                return;
            }

            if(!clientftp.Connected)
            {
                Login();
            }
            clientftp.ChangeRemotePath(dirName);	
            logMsg= "Current directory is " + dirName + ". " + logTask;
            Logger.WriteInfo(logMsg);
        }
		

		/// <summary>
		/// Logs off and marks the session as logged out.
		/// </summary>
		public void Close()
		{			
		    clientftp.Logoff();
            CleanUp();
            logMsg= "Closing... " + logTask;
            Logger.WriteInfo(logMsg);
        }

		#endregion


		#region Local Function


		//Reads Replies from the Remote Host
		//Result in the variables retValue and reply
		private void ReadReply()
		{
            // Example: "226 Transfer complete" gives retValue 226 and reply "Transfer complete". A
            // reply of exactly three characters, such as "226", first sets 226, then fails on
            // Substring(4) and ends as 999. A null or non-numeric reply also gives 999, with "999
            // " put before the text.
            reply = clientftp.LastReply;
            try
            {
                retValue = int.Parse(reply.Substring(0, 3));
                reply = reply.Substring(4);
            }
            catch (Exception ex)
            {
                logMsg="Error in " + logTask + " Reply: " + reply;
                Logger.WriteError(logMsg, ex);
                retValue = 999;
                reply = "999 " + reply;
            }
        }


        private void CleanUp()
        {
           logined=false;

        }

      

        /// <summary>
        /// Exact, case-sensitive comparison with ==, scanning the array in order.
        /// </summary>
        public bool CheckFileNameInList(string[] existingFiles, string fileName)
        {
            for (int f = 0; f <= existingFiles.Length - 1; f++)
                if (existingFiles[f] == fileName) return true;
            return false;
        }

        /// <summary>
        /// Returns destFileName unchanged if it is not in existingFiles. Otherwise everything after
        /// the first dot is replaced by a zero-padded counter until the name is free. Example: if
        /// report.txt is taken, the result is report.000, then report.001 and so on; once
        /// report.999 is taken, the width grows to 4 and counting goes on at report.1000.
        /// </summary>
        public string ComputeFileNameForRename(string[] existingFiles, string destFileName)
        {
            int iCount = 0;
            int length = 3;
            string newFileName = destFileName;
            string initialName = destFileName;
            // Cuts at the first dot, so a.b.txt gets its counters on a, as in a.000.
            if (destFileName.Contains("."))
                initialName = destFileName.Substring(0, destFileName.IndexOf('.'));
            // incremental number if the both files exits
            while (CheckFileNameInList(existingFiles, destFileName))
            {
                StringBuilder basicNumber = new StringBuilder();
                for (int i = 0; i < length; i++)
                {
                    basicNumber.Append('9');
                }
                // maxCount is the largest number with length digits, 999 for length 3. iCount is
                // not reset, so the next, wider pass continues from 1000.
                int maxCount = int.Parse(basicNumber.ToString());

                while ((CheckFileNameInList(existingFiles, destFileName)) && iCount <= maxCount)
                {
                    var iCountString = iCount.ToString().PadLeft(length, '0');
                    newFileName = initialName + "." + iCountString;
                    destFileName = newFileName;
                    iCount = iCount + 1;
                }
                length = length + 1;
            }

            return newFileName;
        }

        /// <summary>
        /// Cuts at the last dot, so a.b.txt gives a.b. A name with no dot, or whose only dot is at
        /// index 0 such as .profile, is returned whole.
        /// </summary>
        public string GetFileNameNoExtension(string remoteName)
        {
            string remoteNameNoExtension = remoteName;
            var lastPointIndex = remoteName.LastIndexOf('.');
            if (lastPointIndex > 0)
                remoteNameNoExtension = remoteName.Substring(0, lastPointIndex);
            return remoteNameNoExtension;
        }

        /// <summary>
        /// The stream must support Seek. Data goes to the name with its extension changed to tmp,
        /// so out/a.txt becomes out/a.tmp, and the file is renamed to the final name only after the
        /// upload call returns.
        /// </summary>
        public void Upload(Stream ms, string remoteFileName)
		{
            if (!clientftp.Connected)
            {
                Login();
            }
            
            var tempRemoteName = Path.ChangeExtension(remoteFileName, "tmp");
            // Resume example: with a 10,000-byte stream and a 4,000-byte tmp file on the server,
            // StartByte becomes "4000", the stream is positioned at 4,000 and the remaining 6,000
            // bytes are sent. A tmp file larger than the stream is treated as stale, and the
            // upload starts at 0.
            var sizeRemoteFile = FileExists(tempRemoteName) ? GetFileSize(tempRemoteName) : 0;
            if (sizeRemoteFile > ms.Length) sizeRemoteFile = 0;
            if (sizeRemoteFile <= ms.Length)
            {
                clientftp.StartByte = sizeRemoteFile.ToString();
                clientftp.RemoteFile = tempRemoteName;
                ms.Seek(sizeRemoteFile, SeekOrigin.Begin);
                clientftp.SetUploadStream(ms);
                try
                {
                    clientftp.Upload();
                }
                catch (nsoftware.IPWorks.IPWorksException e)
                {
                    logMsg = "Error upload files in folder on remote server: " + e.Message + " " + logTask;

                    Logger.WriteError(logMsg);
                    throw;
                }
                // Reset so that later transfers on this component start at the first byte.
                clientftp.StartByte = "0";
                logMsg = "Upload File Complete. " + logTask;
                Logger.WriteInfo(logMsg);
                // With a folder part, the last path segment is taken through a file URI, unescaped
                // and joined to the original folder prefix. For out/a b.txt the segment a%20b.txt
                // becomes a b.txt, and the target is out/a b.txt.
                if (remoteFileName.Contains("/") || remoteFileName.Contains("\\"))
                {
                    Uri nameFileTemp = new Uri(new Uri("file:///"), remoteFileName);
                    if (nameFileTemp.Segments != null && nameFileTemp.Segments.Length > 0)
                    {
                        var justFileName = nameFileTemp.Segments[nameFileTemp.Segments.Length - 1];
                        justFileName = Uri.UnescapeDataString(justFileName);
                        RenameRemoteFile(tempRemoteName, remoteFileName.Substring(0, remoteFileName.LastIndexOfAny(new[] { '/', '\\' }) + 1) + justFileName);
                    }
                }
                else
                {
                    // RenameRemoteFile deletes any existing file with the final name first.
                    RenameRemoteFile(tempRemoteName, remoteFileName);
                }

            }
		}

        public void Upload(string localPath, string remotePath, string userName, string password, string serverIPAddress, string remoteFolder, FileAction fileAction, int port)
        {
		}

		/// <summary>
		/// Transfers a local file straight to remoteName, with no tmp name and no reply check.
		/// FileAction.Append appends to the remote file, and any other action uses a plain upload.
		/// Component errors are logged and rethrown.
		/// </summary>
		public void Upload(string localFilePath, string remoteName, FileAction fileAction)
		{
            if (!clientftp.Connected)
            {
                Login();
            }
            clientftp.LocalFile = localFilePath;
		    clientftp.RemoteFile = remoteName;
            if (fileAction == FileAction.Append)
            {
                try
                {
                    clientftp.Append();
                }
                catch (nsoftware.IPWorks.IPWorksException e)
                {
                    logMsg = "Error upload files in folder on remote server: " + e.Message + " " + logTask;

                    Logger.WriteError(logMsg);
                    throw;
                }
            }
            else
            {
                try
                {
                    clientftp.Upload();
                }
                catch (nsoftware.IPWorks.IPWorksException e)
                {
                    logMsg = "Error upload files in folder on remote server: " + e.Message + " " + logTask;

                    Logger.WriteError(logMsg);
                    throw;
                }
            }
		}

		/// <summary>
		/// Overwrites the component's RemoteFile as a side effect and does not log in first.
		/// </summary>
		public bool FileExists(string fileName)
		{
		    clientftp.RemoteFile = fileName;

		    return clientftp.CheckFileExists();
		}

        /// <summary>
        /// timeout is in seconds and sleep in milliseconds. With timeout 10 and the default 2000,
        /// existence is checked about every 2 s for up to 10 s, and ApplicationException is thrown
        /// if the deadline has passed when the loop ends.
        /// </summary>
        public void WaitForDeletion(string fileName, int timeout, int sleep = 2000)
        {
            DateTime endingTime = DateTime.Now.AddSeconds(timeout);
            while (FileExists(fileName) && endingTime > DateTime.Now)
            {
                Thread.Sleep(sleep);
            }
            if (endingTime < DateTime.Now)
            {
                logMsg = "Timeout Expired! " + logTask;

                Logger.WriteError(logMsg);
                throw new ApplicationException("Timeout Expired!");
            }
        }


        #endregion


        private static int BLOCK_SIZE = 512;

    }
}
