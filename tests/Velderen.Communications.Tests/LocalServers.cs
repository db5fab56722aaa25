using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Velderen.Communications.Tests
{
    /// <summary>
    /// Servers on 127.0.0.1 for the transfer tests: vsftpd and OpenSSH (Debian packages vsftpd, openssh-server;
    /// the tests run as root), each with its own configuration, and the stand-in programs from stubs/.
    /// FTP and SFTP log in as a local user made for the tests.
    /// </summary>
    public static class LocalServers
    {
        public const string User = "velderenxfer";
        public const string Password = "Xfer-6-pass";

        private static int _lastPort;

        /// <summary>
        /// A port that is free now, for a server started later. It is taken below the ephemeral range (32768 and up),
        /// from a block of 40 chosen by the process id, so that neither a bind to port 0, an outgoing connection nor
        /// another test process calling this takes it in the meantime.
        /// </summary>
        public static int FreePort()
        {
            int block = 20000 + Process.GetCurrentProcess().Id % 300 * 40;
            while (true)
            {
                int port = block + Interlocked.Increment(ref _lastPort) % 40;
                TcpListener free = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    free.Start();
                }
                catch (SocketException)
                {
                    continue;
                }
                free.Stop();
                return port;
            }
        }

        /// <summary>Starts a stand-in program that sits beside the tests (under mono when running on Mono).</summary>
        public static Process StartStandIn(string exeName, string arguments, int port)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            bool mono = Type.GetType("Mono.Runtime") != null;
            return Start(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments, port);
        }

        public static Process Start(string program, string arguments, int port)
        {
            Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int i = 0; i < 100 && !process.HasExited; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Stop(process);
            throw new InvalidOperationException(program + " did not start on port " + port);
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit(10000);
            }
        }

        /// <summary>Makes the test user (once) and a folder that it owns.</summary>
        public static string UserFolder(string path)
        {
            Run("useradd", "-M -d /tmp -s /bin/bash " + User, null);
            Run("chpasswd", "", User + ":" + Password);
            System.IO.Directory.CreateDirectory(path);
            Run("chown", User + " \"" + path + "\"", null);
            return path;
        }

        private static void Run(string program, string arguments, string input)
        {
            using (Process p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true }))
            {
                if (input != null) p.StandardInput.WriteLine(input);
                p.StandardInput.Close();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
        }
    }

    /// <summary>vsftpd for the test user, rooted at a folder; ASCII transfers convert line ends as FTP servers do.</summary>
    public sealed class FtpServer : IDisposable
    {
        private readonly Process _process;

        public FtpServer(int port, string root)
        {
            LocalServers.UserFolder(root);
            string conf = Path.Combine(Path.GetDirectoryName(root), "vsftpd.conf");
            string empty = System.IO.Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(root), "vsftpd-empty")).FullName;
            File.WriteAllText(conf, string.Join("\n",
                "listen=YES", "listen_address=127.0.0.1", "listen_port=" + port, "background=NO",
                "anonymous_enable=NO", "local_enable=YES", "write_enable=YES", "local_root=" + root,
                "pasv_enable=YES", "pasv_address=127.0.0.1", "connect_from_port_20=NO",
                "ascii_upload_enable=YES", "ascii_download_enable=YES",
                "seccomp_sandbox=NO", "secure_chroot_dir=" + empty, "pam_service_name=vsftpd", "") );
            _process = LocalServers.Start("/usr/sbin/vsftpd", "\"" + conf + "\"", port);
        }

        public void Dispose()
        {
            LocalServers.Stop(_process);
        }
    }

    /// <summary>OpenSSH sshd with its own host key, password login and the internal SFTP server.</summary>
    public sealed class SshServer : IDisposable
    {
        private readonly Process _process;

        public SshServer(int port, string root)
        {
            LocalServers.UserFolder(root);
            string dir = Path.GetDirectoryName(root);
            string key = Path.Combine(dir, "ssh_host_ed25519_key");
            using (Process keygen = Process.Start("ssh-keygen", "-q -t ed25519 -N \"\" -f \"" + key + "\"")) keygen.WaitForExit();
            System.IO.Directory.CreateDirectory("/run/sshd");
            string conf = Path.Combine(dir, "sshd_config");
            File.WriteAllText(conf, string.Join("\n",
                "Port " + port, "ListenAddress 127.0.0.1", "HostKey " + key, "PidFile none",
                "PasswordAuthentication yes", "KbdInteractiveAuthentication no", "UsePAM no", "StrictModes no",
                "Subsystem sftp internal-sftp", ""));
            _process = LocalServers.Start("/usr/sbin/sshd", "-D -e -f \"" + conf + "\"", port);
        }

        public void Dispose()
        {
            LocalServers.Stop(_process);
        }
    }
}
