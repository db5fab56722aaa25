using System;
using System.Net;

namespace Velderen.Monitor.Common
{
    /// <summary>
    /// FTP client used by the web check to test that a server accepts a login.
    /// </summary>
    public class FTPFactory
    {
        public string remoteHost;
        public string remoteUser;
        public string remotePass;

        /// <summary>
        /// Logs in to remoteHost (port 21, or the port given as host:port) and lists its root
        /// folder; throws when the server can't be reached or refuses the login.
        /// </summary>
        public void login()
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + remoteHost + "/"));
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = new NetworkCredential(remoteUser ?? "anonymous", remotePass ?? string.Empty);
            request.KeepAlive = false;
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
            }
        }
    }
}
