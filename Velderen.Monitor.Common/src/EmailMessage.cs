using System;
using System.Net.Mail;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Velderen.Monitor.Common
{
    /// <summary>
    /// A mail about one log entry: the subject is the starter followed by the subject text, the
    /// body is the entry as the formatter writes it.
    /// </summary>
    public class EmailMessage
    {
        private readonly string to;
        private readonly string from;
        private readonly string subjectLineStarter;
        private readonly string subject;
        private readonly string smtpServer;
        private readonly int smtpPort;
        private readonly LogEntry logEntry;
        private readonly ILogFormatter formatter;

        public EmailMessage(string to, string from, string subjectLineStarter, string subject, string smtpServer, int smtpPort,
            LogEntry logEntry, ILogFormatter formatter)
        {
            this.to = to;
            this.from = from;
            this.subjectLineStarter = subjectLineStarter;
            this.subject = subject;
            this.smtpServer = smtpServer;
            this.smtpPort = smtpPort;
            this.logEntry = logEntry;
            this.formatter = formatter;
        }

        /// <summary>
        /// Sends the mail through the SMTP server; a port of 0 or less means the default port.
        /// Recipients may be separated by ';' or ','.
        /// </summary>
        public void Send()
        {
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(from);
                foreach (string address in to.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (address.Trim().Length > 0)
                        message.To.Add(address.Trim());
                }
                message.Subject = (subjectLineStarter + subject).Replace('\r', ' ').Replace('\n', ' ');
                message.Body = formatter != null ? formatter.Format(logEntry) : logEntry.Message;

                SmtpClient client = smtpPort > 0 ? new SmtpClient(smtpServer, smtpPort) : new SmtpClient(smtpServer);
                using (client)
                {
                    client.Send(message);
                }
            }
        }
    }
}
