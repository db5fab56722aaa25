// Stand-in for the nsoftware IPWorks Ftp component (outside code, not served). Only the members that
// Velderen.Communications.FTPClientnsoftware calls; the FTP work is handed on to FluentFTP. No licence is checked.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FluentFTP;
using FluentFTP.Exceptions;

namespace nsoftware.IPWorks
{
    public enum FtpTransferModes { tmDefault = 0, tmASCII = 1, tmBinary = 2 }

    public enum FtpSSLStartModes { sslAutomatic = 0, sslImplicit = 1, sslExplicit = 2, sslNone = 3 }

    public class IPWorksException : Exception
    {
        public IPWorksException(int code, string message, Exception inner = null) : base(message, inner) { Code = code; }
        public int Code { get; private set; }
    }

    public class FtpDirListEventArgs : EventArgs
    {
        public string FileName { get; set; }
        public bool IsDir { get; set; }
    }

    public class FtpSSLServerAuthenticationEventArgs : EventArgs
    {
        public bool Accept { get; set; }
        public string CertSubject { get; set; }
        public string CertIssuer { get; set; }
        public string Status { get; set; }
    }

    public class FtpPITrailEventArgs : EventArgs
    {
        public int Direction { get; set; }
        public string Message { get; set; }
    }

    public class Ftp : IDisposable
    {
        public delegate void OnDirListHandler(object sender, FtpDirListEventArgs e);
        public event OnDirListHandler OnDirList;

        private FtpClient _client;
        private bool _ascii;
        private Stream _downloadStream;
        private Stream _uploadStream;
        private bool _applyMaskLocally;
        private string _lastReply = string.Empty;

        public string RuntimeLicense { get; set; }
        public FtpTransferModes TransferMode { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string RemoteHost { get; set; }
        public int RemotePort { get; set; } = 21;
        public FtpSSLStartModes SSLStartMode { get; set; } = FtpSSLStartModes.sslNone;
        public bool SSLEnabled { get; set; }
        public int Timeout { get; set; } = 60;
        public bool Passive { get; set; }
        public bool Overwrite { get; set; }
        public string RemoteFile { get; set; } = string.Empty;
        public string LocalFile { get; set; } = string.Empty;
        public string StartByte { get; set; } = "0";

        public bool Connected { get { return _client != null && _client.IsConnected; } }

        public string LastReply { get { return _lastReply; } }

        public string Config(string setting)
        {
            int eq = setting.IndexOf('=');
            if (eq > 0 && setting.Substring(0, eq).Trim().Equals("ApplyFileMaskLocally", StringComparison.OrdinalIgnoreCase))
                _applyMaskLocally = setting.Substring(eq + 1).Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            return string.Empty;
        }

        public void Logon()
        {
            _client = new FtpClient(RemoteHost, User, Password, RemotePort);
            // Timeout is in seconds here (0 = none); values above 1000 are taken as milliseconds.
            int ms = Timeout <= 0 ? 0 : (Timeout > 1000 ? Timeout : Timeout * 1000);
            if (ms > 0)
            {
                _client.Config.ConnectTimeout = ms;
                _client.Config.ReadTimeout = ms;
                _client.Config.DataConnectionConnectTimeout = ms;
                _client.Config.DataConnectionReadTimeout = ms;
            }
            _client.Config.DataConnectionType = Passive ? FtpDataConnectionType.PASV : FtpDataConnectionType.PORT;
            if (SSLEnabled || SSLStartMode != FtpSSLStartModes.sslNone)
                _client.Config.EncryptionMode = SSLStartMode == FtpSSLStartModes.sslImplicit ? FtpEncryptionMode.Implicit : FtpEncryptionMode.Explicit;
            _ascii = TransferMode == FtpTransferModes.tmASCII;
            Run(() => _client.Connect());
        }

        public void Logoff()
        {
            if (_client == null) return;
            try { if (_client.IsConnected) _client.Disconnect(); }
            finally { Reply(); _client.Dispose(); _client = null; }
        }

        public void ChangeTransferMode(int mode)
        {
            _ascii = mode == (int)FtpTransferModes.tmASCII;
            Run(() => Check(_client.Execute(_ascii ? "TYPE A" : "TYPE I")));
            _client.Status.CurrentDataType = _ascii ? FtpDataType.ASCII : FtpDataType.Binary;
        }

        public void ChangeRemotePath(string path)
        {
            Run(() => _client.SetWorkingDirectory(path));
        }

        public void ListDirectory() { List(); }

        public void ListDirectoryLong() { List(); }

        private void List()
        {
            string mask = string.IsNullOrEmpty(RemoteFile) ? "*" : RemoteFile;
            string dir = Path.GetDirectoryName(mask.Replace('\\', '/'))?.Replace('\\', '/');
            string pattern = Path.GetFileName(mask);
            Regex re = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            FtpListItem[] items = Run(() => _client.GetListing(string.IsNullOrEmpty(dir) ? null : dir));
            foreach (FtpListItem item in items)
            {
                if (_applyMaskLocally && !re.IsMatch(item.Name)) continue;
                if (OnDirList != null)
                    OnDirList(this, new FtpDirListEventArgs { FileName = item.Name, IsDir = item.Type == FtpObjectType.Directory });
            }
        }

        public long QueryFileSize()
        {
            long size = Run(() => _client.GetFileSize(RemoteFile, -1));
            if (size < 0)
                throw new IPWorksException(ReplyCode(), "Cannot get the size of " + RemoteFile + ": " + _lastReply);
            return size;
        }

        public bool CheckFileExists()
        {
            return Run(() => _client.FileExists(RemoteFile));
        }

        public void SetDownloadStream(Stream stream) { _downloadStream = stream; }

        public void SetUploadStream(Stream stream) { _uploadStream = stream; }

        public void Download()
        {
            long start = ParseStart();
            _client.Config.DownloadDataType = _ascii ? FtpDataType.ASCII : FtpDataType.Binary;
            if (_downloadStream != null)
            {
                Stream target = _downloadStream;
                _downloadStream = null;
                Run(() => Ok(_client.DownloadStream(target, RemoteFile, start)));
                target.Flush();
                target.Dispose();
                return;
            }
            if (!Overwrite && File.Exists(LocalFile) && start == 0)
                throw new IPWorksException(118, "Local file already exists: " + LocalFile);
            FtpLocalExists mode = start > 0 ? FtpLocalExists.Resume : FtpLocalExists.Overwrite;
            Run(() => Ok(_client.DownloadFile(LocalFile, RemoteFile, mode) != FtpStatus.Failed));
        }

        public void Upload() { Send(false); }

        public void Append() { Send(true); }

        private void Send(bool append)
        {
            long start = ParseStart();
            _client.Config.UploadDataType = _ascii ? FtpDataType.ASCII : FtpDataType.Binary;
            FtpRemoteExists mode = append || start > 0 ? FtpRemoteExists.AddToEnd : FtpRemoteExists.Overwrite;
            if (_uploadStream != null)
            {
                Stream source = _uploadStream;
                _uploadStream = null;
                // IPWorks sends the stream from its current position on; FluentFTP would rewind it first.
                if (source.CanSeek && source.Position > 0) { MemoryStream rest = new MemoryStream(); source.CopyTo(rest); rest.Position = 0; source = rest; }
                Run(() => Ok(_client.UploadStream(source, RemoteFile, mode, false) != FtpStatus.Failed));
                return;
            }
            Run(() => Ok(_client.UploadFile(LocalFile, RemoteFile, mode, false) != FtpStatus.Failed));
        }

        public void DeleteFile(string fileName) { Run(() => _client.DeleteFile(fileName)); }

        public void RenameFile(string newName) { Run(() => _client.Rename(RemoteFile, newName)); }

        public void MakeDirectory(string dir) { Run(() => _client.CreateDirectory(dir, false)); }

        public void RemoveDirectory(string dir) { Run(() => _client.DeleteDirectory(dir)); }

        public void Dispose() { Logoff(); }

        private long ParseStart()
        {
            long start;
            return long.TryParse(StartByte, out start) ? start : 0;
        }

        private void Ok(bool done)
        {
            if (!done) throw new IPWorksException(ReplyCode(), "Transfer failed: " + _lastReply);
        }

        private void Check(FtpReply reply)
        {
            if (!reply.Success) throw new IPWorksException(ReplyCode(), reply.ErrorMessage ?? _lastReply);
        }

        private void Run(Action action) { Run(() => { action(); return true; }); }

        /// <summary>
        /// Runs a FluentFTP call, keeps the server's last reply and turns failures into IPWorksException.
        /// </summary>
        private T Run<T>(Func<T> call)
        {
            if (_client == null) throw new IPWorksException(116, "Not connected");
            try
            {
                T result = call();
                Reply();
                return result;
            }
            catch (IPWorksException)
            {
                throw;
            }
            catch (Exception e)
            {
                Reply();
                FtpCommandException ce = e as FtpCommandException ?? e.InnerException as FtpCommandException;
                if (ce != null && !string.IsNullOrEmpty(ce.CompletionCode))
                    _lastReply = ce.CompletionCode + " " + ce.Message;
                throw new IPWorksException(ReplyCode(), e.Message, e);
            }
        }

        private void Reply()
        {
            if (_client == null) return;
            FtpReply r = _client.LastReply;
            if (!string.IsNullOrEmpty(r.Code)) _lastReply = r.Code + " " + r.Message;
        }

        private int ReplyCode()
        {
            int code;
            return _lastReply.Length >= 3 && int.TryParse(_lastReply.Substring(0, 3), out code) ? code : 999;
        }
    }
}
