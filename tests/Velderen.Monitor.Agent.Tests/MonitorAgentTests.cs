using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Velderen.Monitor.Tests;
using Xunit;

namespace Velderen.Monitor.Agent.Tests
{
    public class MonitorAgentTests
    {
        /// <summary>
        /// ACTION is replaced by an extra action or by nothing; SendRemoteAction is always there.
        /// The script puts the send time as HH:mm:ss.fff after " at " in each message, which the
        /// queue test parses.
        /// </summary>
        const string Package = @"<MonitorConfig xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""><SourceConfigurations>
  <SourceConfiguration xsi:type=""ScriptEventSourceConfiguration"" Enabled=""true""><Id>disk</Id>
    <ActionRules><ActionRule><Actions>
      <Action xsi:type=""SendRemoteAction"" />
      ACTION
    </Actions></ActionRule></ActionRules>
    <Interval>1</Interval>
    <Script>from System import DateTime; from System.Diagnostics import TraceEventType; EventSource.SendEvent('disk C at ' + DateTime.Now.ToString('HH:mm:ss.fff'), 'Disk', TraceEventType.Warning, {'free': 5})</Script>
  </SourceConfiguration>
</SourceConfigurations></MonitorConfig>";

        /// <summary>
        /// PORT becomes the port of the test's SMTP sink.
        /// </summary>
        const string EmailAction = @"<Action xsi:type=""EmailAction""><Recipients><Recipient>ops@localhost</Recipient></Recipients>
        <Sender>agent@localhost</Sender><SubjectTemplate>{title} on {machine}</SubjectTemplate><MessageTemplate>{message}, free {property(free)}</MessageTemplate>
        <SmtpServer>127.0.0.1</SmtpServer><SmtpPort>PORT</SmtpPort></Action>";

        /// <summary>
        /// The agent with the test's package, sending to the server on the port; its Directory is a port where
        /// nothing answers, so the package file stays.
        /// </summary>
        static MonitorProcess Agent(int serverPort, string package)
        {
            return new MonitorProcess("Velderen.Monitor.Agent", "Agent.exe", config =>
            {
                // Points the agent's remoting client at the test server's port.
                config.SelectSingleNode("//system.runtime.remoting//wellknown/@url").Value = "tcp://127.0.0.1:" + serverPort + "/RemoteServer";
                // FreePort releases the port at once, so nothing listens at this address.
                config.SelectSingleNode("//setting[@name='it_velderen_dicom_DirectoryWS_DirectoryWS']/value").InnerText =
                    "http://127.0.0.1:" + MonitorProcess.FreePort() + "/DirectoryWS/Service.asmx";
            }, package);
        }

        [Fact]
        public void AgentSendsItsEventsToTheServerAndMailsThem()
        {
            int serverPort = MonitorProcess.FreePort();
            // Port 0 lets the system pick. The listener stays open, so the agent's connection
            // waits in the backlog until ReceiveMail accepts it.
            TcpListener smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            string eventAction = EmailAction.Replace("PORT", ((IPEndPoint)smtp.LocalEndpoint).Port.ToString());
            using (MonitorProcess server = MonitorProcess.Server(serverPort))
            using (MonitorProcess agent = Agent(serverPort, Package.Replace("ACTION", eventAction)))
            {
                server.Start();
                agent.Start();
                Assert.StartsWith("Agents Warning: 0 : disk C at ", server.WaitFor(l => l.StartsWith("Agents")));

                List<string> mail = ReceiveMail(smtp);
                Assert.Contains("RCPT TO:<ops@localhost>", mail);
                Assert.Contains(mail, l => l.StartsWith("Subject:") && l.Contains("Disk on NODE1"));
                Assert.Contains(mail, l => l.StartsWith("disk C at ") && l.EndsWith(", free 5"));
            }
            smtp.Stop();
        }

        [Fact]
        public void EventsForAStoppedServerWaitInTheQueueAndArriveAfterItsRestart()
        {
            int serverPort = MonitorProcess.FreePort();
            using (MonitorProcess server = MonitorProcess.Server(serverPort))
            using (MonitorProcess agent = Agent(serverPort, Package.Replace("ACTION", "")))
            {
                server.Start();
                agent.Start();
                server.WaitFor(l => l.StartsWith("Agents"));

                server.Stop();
                agent.WaitFor(l => l.Contains("Event is stored locally."));
                // Gives the agent time to write more one-second events into the queue folder.
                Thread.Sleep(3000);
                string queue = Path.Combine(agent.Folder, "OfflineQueue", "Velderen.Monitor.Common.MonitorEventEntry");
                Assert.NotEmpty(Directory.GetFiles(queue));

                DateTime restarted = DateTime.Now;
                server.Start();
                // An event of the time the server was down (its message tells when the script sent it).
                server.WaitFor(l => l.StartsWith("Agents") && DateTime.Parse(l.Substring(l.IndexOf(" at ") + 4, 12)) < restarted, 60);
                // Gives the agent time to send the rest of the queue and delete the files.
                Thread.Sleep(3000);
                Assert.Empty(Directory.GetFiles(queue));
            }
        }

        /// <summary>
        /// A plain SMTP sink: takes one mail and gives back the lines the client sent.
        /// </summary>
        static List<string> ReceiveMail(TcpListener listener)
        {
            List<string> lines = new List<string>();
            listener.Server.ReceiveTimeout = 30000;
            // Poll takes microseconds: 30000000 is 30 s. With no connection by then the test fails
            // with "no mail".
            Assert.True(listener.Pending() || listener.Server.Poll(30000000, SelectMode.SelectRead), "no mail");
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                // The client sends nothing until it gets the 220 greeting.
                writer.WriteLine("220 localhost");
                bool data = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                    // Inside DATA every line is mail text with no reply; only a lone "." ends it.
                    if (data)
                    {
                        if (line == ".") { data = false; writer.WriteLine("250 OK"); }
                    }
                    else if (line.StartsWith("DATA")) { data = true; writer.WriteLine("354 go on"); }
                    else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 OK");
                }
            }
            return lines;
        }
    }
}
