/*
 * Drives a Telnet session over a TcpClient. It writes ASCII text and reads by polling the socket
 * every 100 ms, collecting data bytes and answering option negotiation until the line has been
 * quiet for TimeOutMs or the text ends with an expected prompt. Login waits for a login prompt,
 * sends the user name and an optional password, and raises the timeout for those reads. Reads
 * return null once the socket is disconnected.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MinimalisticTelnet
{
    class TelnetConnection
    {
        TcpClient tcpSocket;
        
        /// <summary>
        /// Quiet period in milliseconds that ends a read; Login replaces it temporarily with its
        /// own timeout.
        /// </summary>
        public int TimeOutMs = 100;

        /// <summary>
        /// Connects in the constructor, so connection failures surface as exceptions from the
        /// TcpClient constructor.
        /// </summary>
        public TelnetConnection(string Hostname, int Port)
        {
            tcpSocket = new TcpClient(Hostname, Port);            
        }

        public void Disconnect()
        {
            tcpSocket.Client.Close(); // killing the socket
        }

        /// <summary>
        /// Returns an empty string when the first text received does not end with a colon after
        /// trimming. Otherwise it returns everything read during the exchange and restores the
        /// previous timeout.
        /// </summary>
        public string Login(string Username, string Password, int LoginTimeOutMs)
        {
            int oldTimeOutMs = TimeOutMs;
            TimeOutMs = LoginTimeOutMs;
            string s = Read("login:");
            if (!s.TrimEnd().EndsWith(":"))
                return "";
            WriteLine(Username);            
            if (!string.IsNullOrEmpty(Password))
            {
                // Waits for a password prompt, but a shell prompt ending in $ or > also ends the
                // wait. The password is sent in either case.
                s += Read(new string[] { "password:", "$", ">" });
                WriteLine(Password);
            }
            s += Read(new string[] { "$", ">" });
            TimeOutMs = oldTimeOutMs;
            return s;
        }

        public void WriteLine(string cmd)
        {
            Write(cmd + "\r\n");
        }

        public void Write(string cmd)
        {
            // When the socket is no longer connected, the text is dropped without an error.
            if (!tcpSocket.Connected) return;
            byte[] buf = System.Text.ASCIIEncoding.ASCII.GetBytes(cmd.Replace("\0xFF", "\0xFF\0xFF"));
            tcpSocket.GetStream().Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Keeps reading while bytes are pending and restarts the quiet timer each time data is
        /// pending. With TimeOutMs 100, each pass sleeps 100 ms, so the read ends on the first pass
        /// that finds nothing pending after 100 ms without data.
        /// </summary>
        public string Read()
        {
            if (!tcpSocket.Connected)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            DateTime LastResponse = DateTime.Now;
            double elapsedMS = 0;
            do
            {
                ParseTelnet(sb);
                System.Threading.Thread.Sleep(100);

                if (tcpSocket.Available > 0)
                {
                    LastResponse = DateTime.Now;
                    elapsedMS = 0;
                }
                else
                {
                    elapsedMS = DateTime.Now.Subtract(LastResponse).TotalMilliseconds;
                }
                
            } while (tcpSocket.Available > 0 || elapsedMS < TimeOutMs);

            return sb.ToString();
        }

        public string Read(string end)
        {
            return Read(new string[] { end });
        }

        public string Read(string[] end)
        {
            if (!tcpSocket.Connected)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            DateTime LastResponse = DateTime.Now;
            double elapsedMS = 0;
            do
            {
                ParseTelnet(sb);
                System.Threading.Thread.Sleep(100);
                if (tcpSocket.Available > 0)
                {
                    LastResponse = DateTime.Now;
                    elapsedMS = 0;
                }
                else
                {
                    elapsedMS = DateTime.Now.Subtract(LastResponse).TotalMilliseconds; 
                    // The prompt is checked only when no bytes are pending, and against the
                    // trimmed text, so a trailing newline after the prompt still matches. The
                    // break ends the read before the quiet timeout.
                    if (end != null && end.Length > 0 && EndsWith(sb.ToString().Trim(), end))
                    {
                        break;
                    }
                }
            } while (tcpSocket.Available > 0 || elapsedMS < TimeOutMs);

            return sb.ToString();
        }

        private bool EndsWith(string source, string[] ends)
        {
            foreach (string end in ends)
            {
                if (source.EndsWith(end))
                    return true;
            }

            return false;
        }
        public bool IsConnected
        {
            get { return tcpSocket.Connected; }
        }

        /// <summary>
        /// Consumes every byte currently available. Ordinary bytes are appended as characters, and
        /// a doubled IAC becomes one data character. For SGA, DO is answered with WILL and the
        /// other three verbs with DO; for any other option, DO is answered with WONT and the rest
        /// with DONT.
        /// </summary>
        private void ParseTelnet(StringBuilder sb)
        {
            while (tcpSocket.Available > 0)
            {
                int input = tcpSocket.GetStream().ReadByte();
                switch (input)
                {
                    // ReadByte returns -1 at end of stream; the loop goes on only while Available
                    // is positive.
                    case -1:
                        break;
                    case (int)Verbs.IAC:
                        // interpret as command
                        int inputverb = tcpSocket.GetStream().ReadByte();
                        if (inputverb == -1) break;
                        switch (inputverb)
                        {
                            case (int)Verbs.IAC:
                                //literal IAC = 255 escaped, so append char 255 to string
                                sb.Append((char)inputverb);
                                break;
                            case (int)Verbs.DO:
                            case (int)Verbs.DONT:
                            case (int)Verbs.WILL:
                            case (int)Verbs.WONT:
                                // reply to all options with "WONT", unless it is SGA (suppress go ahead)
                                int inputoption = tcpSocket.GetStream().ReadByte();
                                if (inputoption == -1) break;
                                tcpSocket.GetStream().WriteByte((byte)Verbs.IAC);
                                if (inputoption == (int)Options.SGA)
                                    tcpSocket.GetStream().WriteByte(inputverb == (int)Verbs.DO ? (byte)Verbs.WILL : (byte)Verbs.DO);
                                else
                                    tcpSocket.GetStream().WriteByte(inputverb == (int)Verbs.DO ? (byte)Verbs.WONT : (byte)Verbs.DONT);
                                tcpSocket.GetStream().WriteByte((byte)inputoption);
                                break;
                            // Other commands after IAC are dropped together with their verb byte.
                            default:
                                break;
                        }
                        break;
                    default:
                        sb.Append((char)input);
                        break;
                }
            }
        }
    }
}
