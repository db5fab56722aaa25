// Stand-in for the nsoftware IPWorks SFTP component (outside code, not served). Only the members that
// Velderen.Communications.SFTPClientnsoftware calls; the SSH work is handed on to SSH.NET. No licence is checked.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace nsoftware.IPWorksSFTP
{
    public enum SftpSSHAuthModes { amNone = 0, amMultiFactor = 1, amPassword = 2, amPublicKey = 3 }

    public class IPWorksSFTPException : Exception
    {
        public IPWorksSFTPException(int code, string message, Exception inner = null) : base(message, inner) { Code = code; }
        public int Code { get; private set; }
    }

    public class SftpDirListEventArgs : EventArgs
    {
        public string FileName { get; set; }
        public bool IsDir { get; set; }
    }

    /// <summary>
    /// Raised while connecting. Fingerprint is the MD5 of the server's host key as colon separated
    /// hex ("3f:a2:..."). Accept starts true; a handler sets it false to refuse the server.
    /// </summary>
    public class SftpSSHServerAuthenticationEventArgs : EventArgs
    {
        public bool Accept { get; set; }
        public string Fingerprint { get; set; }
    }

    public class SftpSSHStatusEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Sftp : IDisposable
    {
        public delegate void OnSSHServerAuthenticationHandler(object sender, SftpSSHServerAuthenticationEventArgs e);
        public delegate void OnDirListHandler(object sender, SftpDirListEventArgs e);

        public event OnSSHServerAuthenticationHandler OnSSHServerAuthentication;
        public event OnDirListHandler OnDirList;

        private SftpClient _client;

        public string RuntimeLicense { get; set; }
        public string SSHUser { get; set; }
        public string SSHPassword { get; set; }
        public SftpSSHAuthModes SSHAuthMode { get; set; } = SftpSSHAuthModes.amPassword;
        public int Timeout { get; set; } = 60;
        public bool Overwrite { get; set; }
        public string RemoteFile { get; set; } = string.Empty;
        public string LocalFile { get; set; } = string.Empty;

        public bool Connected { get { return _client != null && _client.IsConnected; } }

        public void SSHLogon(string host, int port)
        {
            // Only password logon works in this stub, whereas the IPWorks component also logs on
            // with amPublicKey and its other modes.
            if (SSHAuthMode != SftpSSHAuthModes.amPassword)
                throw new IPWorksSFTPException(1001, "Only password authentication is available");
            ConnectionInfo info = new ConnectionInfo(host, port, SSHUser, new PasswordAuthenticationMethod(SSHUser, SSHPassword ?? string.Empty));
            // Timeout is in seconds (0 = none); values above 1000 are taken as milliseconds.
            if (Timeout > 0) info.Timeout = TimeSpan.FromMilliseconds(Timeout > 1000 ? Timeout : Timeout * 1000);
            _client = new SftpClient(info);
            _client.HostKeyReceived += (s, e) =>
            {
                SftpSSHServerAuthenticationEventArgs args = new SftpSSHServerAuthenticationEventArgs
                {
                    Accept = true,
                    Fingerprint = string.Join(":", e.FingerPrint.Select(b => b.ToString("x2")))
                };
                if (OnSSHServerAuthentication != null) OnSSHServerAuthentication(this, args);
                e.CanTrust = args.Accept;
            };
            try
            {
                _client.Connect();
            }
            catch (Exception ex)
            {
                _client.Dispose();
                _client = null;
                throw new IPWorksSFTPException(ex is SshAuthenticationException ? 1101 : 1100, ex.Message, ex);
            }
        }

        public void SSHLogoff()
        {
            if (_client == null) return;
            if (_client.IsConnected) _client.Disconnect();
            _client.Dispose();
            _client = null;
        }

        public void ChangeRemotePath(string path) { Run(() => _client.ChangeDirectory(path)); }

        public void ListDirectory()
        {
            string mask = string.IsNullOrEmpty(RemoteFile) ? "*" : RemoteFile.Replace('\\', '/');
            int slash = mask.LastIndexOf('/');
            string dir = slash >= 0 ? mask.Substring(0, slash + 1) : ".";
            string pattern = slash >= 0 ? mask.Substring(slash + 1) : mask;
            Regex re = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            foreach (var entry in Run(() => _client.ListDirectory(dir).ToList()))
            {
                if (entry.Name == "." || entry.Name == ".." || !re.IsMatch(entry.Name)) continue;
                if (OnDirList != null)
                    OnDirList(this, new SftpDirListEventArgs { FileName = entry.Name, IsDir = entry.IsDirectory });
            }
        }

        public bool CheckFileExists() { return Run(() => _client.Exists(RemoteFile)); }

        public void Download()
        {
            if (!Overwrite && File.Exists(LocalFile))
                throw new IPWorksSFTPException(118, "Local file already exists: " + LocalFile);
            using (FileStream fs = File.Create(LocalFile))
            {
                Run(() => _client.DownloadFile(RemoteFile, fs));
            }
        }

        public void Upload()
        {
            using (FileStream fs = File.OpenRead(LocalFile))
            {
                Run(() => _client.UploadFile(fs, RemoteFile, Overwrite));
            }
        }

        public void Append()
        {
            // SftpClient.Open does not resolve a relative path against the working directory: done here.
            string path = RemoteFile.StartsWith("/") || _client == null ? RemoteFile : _client.WorkingDirectory.TrimEnd('/') + "/" + RemoteFile;
            using (FileStream fs = File.OpenRead(LocalFile))
            using (Stream remote = Run(() => _client.Open(path, FileMode.Append, FileAccess.Write)))
            {
                fs.CopyTo(remote);
            }
        }

        public void DeleteFile(string fileName) { Run(() => _client.DeleteFile(fileName)); }

        public void RenameFile(string newName) { Run(() => _client.RenameFile(RemoteFile, newName)); }

        public void MakeDirectory(string dir) { Run(() => _client.CreateDirectory(dir)); }

        public void RemoveDirectory(string dir) { Run(() => _client.DeleteDirectory(dir)); }

        public void Dispose() { SSHLogoff(); }

        private void Run(Action action) { Run(() => { action(); return true; }); }

        /// <summary>
        /// Runs an SSH.NET call and turns its failures into IPWorksSFTPException.
        /// </summary>
        private T Run<T>(Func<T> call)
        {
            if (_client == null) throw new IPWorksSFTPException(116, "Not connected");
            try
            {
                return call();
            }
            catch (SftpPathNotFoundException e) { throw new IPWorksSFTPException(2, e.Message, e); }
            catch (SftpPermissionDeniedException e) { throw new IPWorksSFTPException(3, e.Message, e); }
            catch (SshException e) { throw new IPWorksSFTPException(4, e.Message, e); }
        }
    }
}
