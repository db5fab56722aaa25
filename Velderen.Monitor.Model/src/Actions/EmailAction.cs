/*
 * Delivers monitor alerts for single events and for node state changes by email, SMS or C2DM push.
 * The instance Execute uses its XML-serialized settings and sends one email to all recipients
 * together. The static SendNotifications overloads read SMTP settings and templates from
 * appSettings and route each address by its prefix: c2dm goes to a push message, sms goes to
 * SMSProvider, and anything else goes to the matching SendNotification overload. Those overloads
 * format a subject and body with MonitorEventFormatter or MonitorStateFormatter, send an
 * EmailMessage and set Alerted on success. Failures to deliver to a recipient are logged, not
 * thrown, so one bad recipient does not stop the rest.
 */
using System;
using System.Xml.Serialization;

using System.Collections.Generic;
using System.Text;
using System.Configuration;

using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Logging.Formatters;
using Velderen.Monitor.Model.Provider;
using Velderen.Common.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Velderen.Monitor.Model.Actions
{
    /// <summary>
    /// Marked serializable and mapped with XmlSerializer attributes, so the action's settings can
    /// be read from and written as XML.
    /// </summary>
    [Serializable]
    public class EmailAction : Action
    {
        /// <summary>
        /// Addresses that ConstructDestination joins into one destination string for Execute; the
        /// static SendNotifications methods take their own address list instead.
        /// </summary>
        private List<string> recipients = new List<string>();
        /// <summary>
        /// Body template handed to MonitorEventFormatter in Execute; it is exposed under both
        /// MessageFormatter and MessageTemplate.
        /// </summary>
        private string messageFormatter = string.Empty;
        private string sender = string.Empty;
        private string subjectLineStarter = string.Empty;
        private string subjectLineEnder = string.Empty;
        private string smtpServer = string.Empty;
        /// <summary>
        /// Zero until set; it is passed to EmailMessage unchanged.
        /// </summary>
        private int smtpPort = 0;
        private string subjectTemplate = string.Empty;

        [XmlArray(ElementName = "Recipients")]
        [XmlArrayItem(ElementName = "Recipient")]
        public List<string> Recipients
        {
            get { return recipients; }
            set { recipients = value; }
        }

        [XmlElement]
        public string Sender
        {
            get { return sender; }
            set { sender = value; }
        }

        [XmlElement]
        public string MessageFormatter
        {
            get { return messageFormatter; }
            set { messageFormatter = value; }
        }

        /// <summary>
        /// Second name for the same field as MessageFormatter, so whichever of the two is set last
        /// decides the body template.
        /// </summary>
        [XmlElement]
        public string MessageTemplate
        {
            get { return messageFormatter; }
            set { messageFormatter = value; }
        }

        [XmlElement]
        public string SubjectTemplate
        {
            get { return subjectTemplate; }
            set { subjectTemplate = value; }
        }

        [XmlElement]
        public string SubjectLineStarter
        {
            get { return subjectLineStarter; }
            set { subjectLineStarter = value; }
        }

        [XmlElement]
        public string SubjectLineEnder
        {
            get { return subjectLineEnder; }
            set { subjectLineEnder = value; }
        }

        [XmlElement]
        public int SmtpPort
        {
            get { return smtpPort; }
            set { smtpPort = value; }
        }

        [XmlElement]
        public string SmtpServer
        {
            get { return smtpServer; }
            set { smtpServer = value; }
        }

        /// <summary>
        /// Formats the subject from the event with SubjectTemplate and sends one message to all
        /// Recipients. It returns false after logging when building or sending fails, and true
        /// otherwise. Unlike SendNotification, it does not set Alerted.
        /// </summary>
        public override bool Execute(MonitorEventEntry args)
        {
            string to = string.Empty;
            try
            {
                // to is filled first so the catch can log the destination even when formatting or
                // sending fails later.
                to = ConstructDestination(this.recipients);
                ILogFormatter subjectFormatter = new MonitorEventFormatter(this.SubjectTemplate);
                string m_subject = subjectFormatter?.Format(args) ?? string.Empty;

                // SubjectLineStarter is passed on its own, and the next argument is a space, the
                // formatted subject, a space and the ender; subject "CPU high" with ender "[srv]"
                // gives " CPU high [srv]".
                EmailMessage email = new EmailMessage(to,
                    this.Sender,
                    this.SubjectLineStarter,
                    " " + m_subject + " " + this.SubjectLineEnder,
                    this.SmtpServer,
                    this.SmtpPort,
                    args, new MonitorEventFormatter(this.MessageFormatter));
                email.Send();
            }
            catch (Exception ex)
            {
                Logger.WriteError("Error while sending email to {0} through {1}:{2}\r\n{3}", to, smtpServer, smtpPort, ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Sends an event alert to each address, using SMTP settings and templates read from
        /// appSettings on every call. int.Parse throws on a missing or non-numeric SmtpPort before
        /// any address is handled, and that exception reaches the caller.
        /// </summary>
        public static void SendNotifications(MonitorEventEntry args, List<string> addresses)
        {
            string m_smtpServer = System.Configuration.ConfigurationManager.AppSettings["SmtpServer"];
            int m_smtpPort = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]);
            string m_sender = System.Configuration.ConfigurationManager.AppSettings["Sender"];
            string m_subjectLineStarter = System.Configuration.ConfigurationManager.AppSettings["SubjectLineStarter"];
            string m_subjectLineEnder = System.Configuration.ConfigurationManager.AppSettings["SubjectLineEnder"];
            string m_subjectTemplate = System.Configuration.ConfigurationManager.AppSettings["SubjectTemplate"];
            string messageTemplate = System.Configuration.ConfigurationManager.AppSettings["MessageTemplate"];
            // SMS body template: the SMSTemplate setting, with the general MessageTemplate given
            // to TextHelper.Coalesce as the alternative.
            string SmsTemplate = Common.Utilities.TextHelper.Coalesce(
                    new[]
                    {
                        System.Configuration.ConfigurationManager.AppSettings["SMSTemplate"],
                        messageTemplate
                    });

            foreach (string s in addresses)
            {
                string m_recipient = s;
                // Null and empty entries in the list are skipped.
                if (!string.IsNullOrEmpty(m_recipient))
                {

                    // For "sms:+4512345678" the moniker is "sms:"; a moniker starting with sms in
                    // any letter case switches this recipient to the SMS template.
                    string moniker = GetMoniker(m_recipient);
                    string messageTemplateNodeSpecific = messageTemplate;
                    if (moniker != null)
                    {
                        if (moniker.ToLower().StartsWith("sms"))
                        {
                            messageTemplateNodeSpecific = SmsTemplate;
                        }
                    }


                    // Because this test uses Contains, "c2dm:" anywhere in the address selects
                    // push. Every "c2dm:" and "sms:" is then stripped, so "sms:c2dm:abc" becomes
                    // "abc".
                    if (m_recipient.Contains("c2dm:"))
                    {
                        try
                        {
                            m_recipient = m_recipient.Replace("c2dm:", string.Empty).Replace("sms:", string.Empty);
                            SendMessageUsingC2DM(m_recipient, args);
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteWarning(ex.ToString());
                        }
                    }         
                    else if (moniker != null && m_recipient.StartsWith("sms"))
                    {
                        try
                        {
                            // Replace removes every occurrence of the moniker, so "sms:+4512" is
                            // sent to "+4512". Only addresses with a colon after a lowercase "sms"
                            // prefix reach this branch.
                            m_recipient = m_recipient.Replace(moniker,string.Empty);
                            ILogFormatter messageFormatter = new MonitorEventFormatter(messageTemplateNodeSpecific);
                            string m_message = messageFormatter != null ? messageFormatter.Format(args) : string.Empty;
                            SMSProvider p = new SMSProvider();
                            p.SendMessage(m_recipient, m_message);
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteWarning(ex.ToString());
                        }
                    }
                    else
                    {
                        // Everything else is emailed. An address such as "SMS:123" arrives here
                        // with the SMS template, because the prefix test above is case-sensitive
                        // while the template choice is not.
                        SendNotification(args,
                            m_smtpServer,
                            m_smtpPort,
                            m_sender,
                            m_recipient,
                            m_subjectLineStarter,
                            m_subjectLineEnder,
                            m_subjectTemplate,
                            messageTemplateNodeSpecific);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes an event through C2DMHelper with type, node, level, title and message fields,
        /// passing the current short time string as the second argument. Messages over 500
        /// characters are cut to 497 plus "...", so the msg field never exceeds 500 characters.
        /// </summary>
        private static void SendMessageUsingC2DM(string recipient, MonitorEventEntry args)
        {
            string auth = C2DMHelper.AuthToken;
            System.Collections.Specialized.NameValueCollection data = new System.Collections.Specialized.NameValueCollection();
            data.Add("type", args.AppDomainName);
            data.Add("node", args.MachineName);
            data.Add("lev", args.Severity.ToString());
            data.Add("title", args.Title);
            string msg = args.Message.Length > 500 ? args.Message.Substring(0, 497) + "..." : args.Message;
            data.Add("msg", msg);
            Logger.WriteInfo("C2DM message={0}", msg);
            Logger.WriteInfo("C2DM recipient={0}", recipient);
            C2DMHelper.SendMessage(
                recipient,
                DateTime.Now.ToShortTimeString(),
                auth,
                data);
        }

        private static string GetMoniker(string s)
        {
            int index = s.IndexOf(':', 0);
            if (index > 0) return s.Substring(0, index+1);
            return null;
        }

        /// <summary>
        /// Emails one recipient about an event. args.Alerted is set only after Send returns; any
        /// failure is logged as an error and swallowed, leaving Alerted unchanged.
        /// </summary>
        public static void SendNotification(
            MonitorEventEntry args,
            string smtpServer,
            int smtpPort,
            string sender,
            string recipient,
            string subjectLineStarter,
            string subjectLineEnder,
            string subjectTemplate,
            string messageFormatter)
        {
            try
            {
                ILogFormatter m_subjectFormatter = new MonitorEventFormatter(subjectTemplate);
                string m_subject = m_subjectFormatter?.Format(args) ?? string.Empty;

                EmailMessage email = new EmailMessage(recipient,
                    sender,
                    subjectLineStarter,
                    " " + m_subject + " " + subjectLineEnder,
                    smtpServer,
                    smtpPort,
                    args, new MonitorEventFormatter(messageFormatter));
                email.Send();
                args.Alerted = true;
                // A null Id is logged as empty text.
                Logger.Write("Notification for {0} sent to {1} through {2}:{3}", 
                    args.Id != null ? args.Id : string.Empty,recipient, smtpServer, smtpPort);

            }
            catch (Exception ex)
            {
                Logger.WriteError("Error while sending notification to {0} through {1}:{2}\r\n{3}", recipient, smtpServer, smtpPort, ex);
            }
        }

        /// <summary>
        /// State-change counterpart of the event overload. It uses the same appSettings for SMTP
        /// and subject framing, but StateSubjectTemplate, StateMessageTemplate and SMSStateTemplate
        /// for the text, and MonitorStateFormatter for formatting.
        /// </summary>
        public static void SendNotifications(NodeStateEntry args, List<string> addresses)
        {
            string m_smtpServer = System.Configuration.ConfigurationManager.AppSettings["SmtpServer"];
            int m_smtpPort = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]);
            string m_sender = System.Configuration.ConfigurationManager.AppSettings["Sender"];
            string m_subjectLineStarter = System.Configuration.ConfigurationManager.AppSettings["SubjectLineStarter"];
            string m_subjectLineEnder = System.Configuration.ConfigurationManager.AppSettings["SubjectLineEnder"];
            string m_subjectTemplate = System.Configuration.ConfigurationManager.AppSettings["StateSubjectTemplate"];
            string messageTemplate = System.Configuration.ConfigurationManager.AppSettings["StateMessageTemplate"];
            string SmsTemplate = Common.Utilities.TextHelper.Coalesce(
                    new[]
            {
                System.Configuration.ConfigurationManager.AppSettings["SMSStateTemplate"],
                messageTemplate
            });

            foreach (string s in addresses)
            {
                string m_recipient = s;
                if (!string.IsNullOrEmpty(m_recipient))
                {
                    string moniker = GetMoniker(m_recipient);
                    string messageTemplateNodeSpecific = messageTemplate;
                    if (moniker != null)
                    {
                        if (moniker.ToLower().StartsWith("sms"))
                        {
                            messageTemplateNodeSpecific = SmsTemplate;
                        }
                    }

                    if (!string.IsNullOrEmpty(m_recipient))
                    {
                        // Here push requires a moniker and a "c2dm" prefix, and only the moniker
                        // is removed, so "c2dm:regid" is sent to "regid".
                        if (moniker != null && m_recipient.StartsWith("c2dm"))
                        {
                            try
                            {
                                m_recipient = m_recipient.Replace(moniker, string.Empty);
                                SendMessageUsingC2DM(m_recipient, args);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteWarning(ex.ToString());
                            }
                        }
                        else if (moniker != null && m_recipient.StartsWith("sms"))
                        {
                            try
                            {
                                m_recipient = m_recipient.Replace(moniker, string.Empty);
                                ILogFormatter messageFormatter = new MonitorStateFormatter(messageTemplateNodeSpecific);
                                string m_message = messageFormatter != null ? messageFormatter.Format(args) : string.Empty;
                                SMSProvider p = new SMSProvider();
                                p.SendMessage(m_recipient, m_message);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteWarning(ex.ToString());
                            }
                        }
                        else
                        {
                            SendNotification(args,
                                 m_smtpServer,
                                 m_smtpPort,
                                 m_sender,
                                 m_recipient,
                                 m_subjectLineStarter,
                                 m_subjectLineEnder,
                                 m_subjectTemplate,
                                 messageTemplateNodeSpecific);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Push payload for a state change. A leading "c2dm:" still present is dropped from the
        /// recipient; the caller normally removes the moniker already.
        /// </summary>
        private static void SendMessageUsingC2DM(string recipient, NodeStateEntry args)
        {
            string auth = C2DMHelper.AuthToken;
            if (recipient.StartsWith("c2dm:")) recipient = recipient.Substring(5, recipient.Length - 5);
            System.Collections.Specialized.NameValueCollection data = new System.Collections.Specialized.NameValueCollection();
            data.Add("type", args.MainPropertyName);
            data.Add("node", args.MachineName);
            data.Add("lev", args.Severity.ToString());
            // The title is the instance and the value joined by "=", with null parts as empty
            // text; for example, instance "C:" and value 92 give "C:=92".
            data.Add("title", args.Instance?.ToString()+"="+args.MainPropertyValue?.ToString());
            // Description takes precedence over the event message; when both are null, no msg
            // field is added.
            string msg = args.Description ?? args.EventEntry.Message;
            if (msg != null)
            {
                msg = msg.Length > 500 ? msg.Substring(0, 497) + "..." : msg;
                data.Add("msg", msg);
                Logger.WriteInfo("C2DM message={0}", msg);
            }

            // The second argument is the string hash of machine, property and instance, so pushes
            // for the same state carry the same value within a process.
            string id = (args.MachineName + args.MainPropertyName + args.Instance?.ToString()).GetHashCode().ToString();
            C2DMHelper.SendMessage(
                recipient,
                id,
                auth,
                data);
        }

        /// <summary>
        /// Emails one recipient about a state change and sets Alerted only after Send returns. On
        /// failure it logs the error, then both templates and whatever subject text was produced
        /// before the failure.
        /// </summary>
        public static void SendNotification(
           NodeStateEntry args,
           string smtpServer,
           int smtpPort,
           string sender,
           string recipient,
           string subjectLineStarter,
           string subjectLineEnder,
           string subjectTemplate,
           string messageFormatter)
        {
            // Declared outside the try so the catch can log it; it stays empty if subject
            // formatting is the step that failed.
            string subject = string.Empty;
            try
            {
                MonitorStateFormatter m_subjectFormatter = new MonitorStateFormatter(subjectTemplate);
                subject = m_subjectFormatter?.Format(args) ?? string.Empty;
                EmailMessage email = new EmailMessage(recipient,
                    sender,
                    subjectLineStarter,
                    " " + subject + " " + subjectLineEnder,
                    smtpServer,
                    smtpPort,
                    args,
                    new MonitorStateFormatter(messageFormatter));
                email.Send();
                args.Alerted = true;
                Logger.Write("Notification for state change sent to {0} through {1}:{2}", recipient, smtpServer, smtpPort);

            }
            catch (Exception ex)
            {
                Logger.WriteError("Error while sending state notification to {0} through {1}:{2}\r\n{3}", recipient, smtpServer, smtpPort, ex);
                Logger.WriteInfo("State subject template: {0}\n State subject text: {1}\n State message template: {2}", subjectTemplate ?? string.Empty, subject, messageFormatter ?? string.Empty);
            }
        }

        /// <summary>
        /// Joins the list with "; " separators: {"a", "b", "c"} gives "a; b; c", a single entry is
        /// returned unchanged, and a null or empty list gives an empty string.
        /// </summary>
        public static string ConstructDestination(List<string> recipients)
        {
            StringBuilder recips = new StringBuilder();

            if (recipients != null && recipients.Count > 0)
            {
                if (recipients.Count > 1)
                {
                    for (int i = 0; i < recipients.Count - 1; i++)
                    {
                        recips.Append(recipients[i]);
                        recips.Append("; ");
                    }
                }
                recips.Append(recipients[recipients.Count - 1]);
            }

            return recips.ToString();
        }
    }
}
