/*
 * Holds the XML-serialized settings of a web or FTP availability check and builds a WebCheck from
 * them. Each property is written as its own XML element; the defaults are a 30000 ms timeout, port
 * 80, the HTTP scheme, 5 retries and empty text checks, which WebCheck treats as disabled.
 * GetEventSource copies every setting of this class plus Interval, Id, Message, Tag, Severity and
 * ActionRules onto a new WebCheck, logging and returning null on failure.
 */
using Velderen.Common.Logging;
using System;
using System.Xml.Serialization;

namespace Velderen.Monitor.Model.Events.Network
{
    [Serializable]
    public class WebCheckConfiguration : EventSourceConfiguration
    {
        #region Fields
        /// <summary>
        /// Milliseconds per HTTP request.
        /// </summary>
        private int _timeout = 30000;
        private int _port = 80;
        private String _scheme = "HTTP";
        private String _relativeUrl;
        private String _url;
        /// <summary>
        /// Attempts per check; every one must succeed for an Information result.
        /// </summary>
        private int retries = 5;
        /// <summary>
        /// Passed to the WebCheck and reported there as the node field of each event.
        /// </summary>
        private String _itemIdOrName;
        private String _username;
        /// <summary>
        /// Used, together with Username, only by the FTP scheme for its login.
        /// </summary>
        private String _password;
        /// <summary>
        /// Sent as the HTTP User-Agent header when not empty.
        /// </summary>
        private String _userAgent;
        private String _checkTextPresent = "";
        private String _checkTextMissing = "";

        #endregion

        #region Public properties
        [XmlElement]
        public String CheckTextMissing
        {
            get { return _checkTextMissing; }
            set { _checkTextMissing = value; }
        }
        [XmlElement]
        public String CheckTextPresent
        {
            get { return _checkTextPresent; }
            set { _checkTextPresent = value; }
        }

        [XmlElement]
        public int Retries
        {
            get { return retries; }
            set { retries = value; }
        }

        [XmlElement]
        public String UserAgent { get { return _userAgent; } set { _userAgent = value; } }
        [XmlElement]
        public String ItemIdOrName
        {
            get { return _itemIdOrName; }
            set { _itemIdOrName = value; }

        }
        /// <summary>
        /// May be a format string with {0} for the node's host, or a bare host when the check has
        /// no node.
        /// </summary>
        [XmlElement]
        public String Url
        {
            get { return _url; }
            set { _url = value; }
        }
        [XmlElement]
        public String RelativeUrl
        {
            get { return _relativeUrl; }
            set { _relativeUrl = value; }
        }
        [XmlElement]
        public Int32 Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        [XmlElement]
        public Int32 Port
        {
            get { return _port; }
            set { _port = value; }
        }
        [XmlElement]
        public String Scheme
        {
            get { return _scheme; }
            set { _scheme = value; }
        }

        [XmlElement]
        public String Username
        {
            get { return _username; }
            set { _username = value; }
        }
        [XmlElement]
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Description is not copied; WebCheck writes its own description on every check, so here
        /// it only appears in the warning log.
        /// </summary>
        public override IEventSource GetEventSource()
        {
            WebCheck eventSource = null;
            try
            {
                eventSource = new WebCheck();
                eventSource.Interval = Interval;
                eventSource.ItemIdOrName = this.ItemIdOrName;
                eventSource.Id = Id;
                eventSource.Message = Message;
                eventSource.Port = this.Port;
                eventSource.RelativeUrl = this.RelativeUrl;
                eventSource.Url = this.Url;
                eventSource.Scheme = this.Scheme;
                eventSource.Username = this.Username;
                eventSource.Password = this.Password;
                eventSource.UserAgent = this.UserAgent;
                eventSource.Tag = Tag;
                eventSource.Timeout = Timeout;
                eventSource.Severity = Severity;
                eventSource.ActionRules = ActionRules;
                eventSource.Retries = this.Retries;
                eventSource.CheckTextMissing = CheckTextMissing;
                eventSource.CheckTextPresent = CheckTextPresent;
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(String.Format("Cannot configure Event {0} -- {1}.", Id, Description));
                Logger.WriteError(ex);
                eventSource = null;
            }
            return eventSource;
        }
        #endregion
    }
}
