/*
 * Probes a web or FTP endpoint for a node, or for a fixed Url when no node is given, and reports
 * availability as one event per check. CheckNode builds the address, repeats the probe Retries
 * times while counting successful attempts in retryValidate, then maps that count to a severity
 * and description and optionally checks the last response body for required or forbidden text.
 * SendEvent packs status code, address and timing into the event data.
 */
using Velderen.Common.Logging;
using Velderen.Communications;
using Velderen.LORVENIA.Common;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
namespace Velderen.Monitor.Model.Events.Network
{
    public class WebCheck : BaseNodeCheck
    {
        #region Fields
        /// <summary>
        /// Milliseconds, as given to HttpWebRequest.Timeout.
        /// </summary>
        private int _timeout = 30000;
        private int _port = 80;
        private String _scheme = "HTTP";
        private String _relativeUrl;
        private String _url;
        /// <summary>
        /// Attempts per check; the result is Information only when every attempt succeeds.
        /// </summary>
        private int _retries = 5;
        private String _username;
        private String _password;
        private String _userAgent;
        /// <summary>
        /// Set during CheckNode and read by SendEvent for the url field, so it carries state
        /// between the two calls.
        /// </summary>
        private Uri uri;
        private String hostName;
        /// <summary>
        /// Matched by substring against the HttpStatusCode name, not the number: e.g.
        /// "NotFound,Forbidden" accepts a 404 response, whose name is NotFound.
        /// </summary>
        private String _ignoredStatusCodes;
        /// <summary>
        /// Empty strings disable the body checks in CheckNode.
        /// </summary>
        private String _checkTextPresent = "";
        private String _checkTextMissing = "";
        #endregion

        #region Public properties
        public int Retries
        {
            get { return _retries; }
            set { _retries = value; }
        }
        public String UserAgent { get { return _userAgent; } set { _userAgent = value; } }
        public String Url
        {
            get { return _url; }
            set { _url = value; }
        }
        public String RelativeUrl
        {
            get { return _relativeUrl; }
            set { _relativeUrl = value; }
        }
        public Int32 Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        public Int32 Port
        {
            get { return _port; }
            set { _port = value; }
        }
        public String Scheme
        {
            get { return _scheme; }
            set { _scheme = value; }
        }
        public String Username
        {
            get { return _username; }
            set { _username = value; }
        }
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public String IgnoredStatusCodes
        {
            get { return _ignoredStatusCodes; }
            set { _ignoredStatusCodes = value; }
        }
        public String CheckTextMissing
        {
            get { return _checkTextMissing; }
            set { _checkTextMissing = value; }
        }
        public String CheckTextPresent
        {
            get { return _checkTextPresent; }
            set { _checkTextPresent = value; }
        }
        #endregion

        #region Constructors
        public WebCheck()
        { }
        #endregion

        #region Protected methods
        protected override void CheckNode(Node node)
        {
            var severity = TraceEventType.Information;
            TimeSpan? timeTaken = null;
            int retryValidate = 0;
            String statusCode = null;
            String responseContent = null;
            // statusCode, timeTaken and responseContent are overwritten by later attempts, so the
            // event reports the last values set.
            for (int i = 1; i <= Retries; i++)
            {
                try
                {
                    // Create base web address
                    Uri baseUri = null;
                    if (node != null)
                    {
                        // IPAddress wins over HostName when both are set.
                        hostName = node.IPAddress ?? node.HostName;
                        // If the url is set use that
                        if (!String.IsNullOrEmpty(Url))
                        {
                            baseUri = new Uri(string.Format(Url, hostName));
                        }
                        else
                        {
                            // check if the IP address also has part of the URL
                            if (hostName.Contains("/"))
                                baseUri = new Uri(string.Format("{0}://{1}",Scheme,hostName));
                            else
                                baseUri = new Uri(string.Format("{0}://{1}:{2}", Scheme, hostName, Port));
                        }
                    }
                    else
                    {
                        // no node selected, only go back when no url is set
                        if (String.IsNullOrEmpty(Url))
                            return;
                        hostName = Url;
                        baseUri = new Uri(string.Format("{0}://{1}:{2}", Scheme, Url, Port));
                    }

                    // Create complete web address; only when RelativeUrl is set
                    uri = new Uri(baseUri, RelativeUrl);


                    // Scheme is compared case-insensitively; any scheme other than HTTP or FTP
                    // never counts a success, so the check ends as an Error.
                    if (Scheme.ToUpper() == "HTTP")
                    {
                        // Create the web request
                        HttpStatusCode? httpStatusCode = null;
                        HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
                        request.Timeout = Timeout;
                        if (!String.IsNullOrEmpty(UserAgent))
                            request.UserAgent = UserAgent;

                        Stopwatch sw = new Stopwatch();
                        // Timing covers only GetResponse, not reading the body afterwards.
                        sw.Start();

                        // Get response
                        using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                        {
                            // Stop time, get status code and time taken
                            sw.Stop();
                            httpStatusCode = response.StatusCode;
                            if (httpStatusCode.HasValue)
                                statusCode = httpStatusCode.Value.ToString();
                            timeTaken = sw.Elapsed;
                            responseContent = GetResponseContent(response);
                            // A returned response counts as a success; non-success HTTP statuses
                            // raise WebException instead and are handled below.
                            retryValidate++;
                        }
                    }
                    else if (Scheme.ToUpper() == "FTP")
                    {
                        // FTP only tests that a login succeeds; no timing or content is recorded.
                        FTPFactory remote = new FTPFactory();
                        remote.remoteUser = Username;
                        remote.remotePass = Password;
                        remote.remoteHost = hostName;
                        try
                        {
                            remote.login();
                            statusCode = "OK";
                            retryValidate++;
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteError(ex);
                            severity = TraceEventType.Error;
                            statusCode = ex.Message;
                        }
                    }
                }
                catch (WebException ex)
                {
                    // Check whether there is a response (and status code)
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    // Without a response, such as on a timeout or failed name lookup, the attempt
                    // counts as failed and statusCode keeps its earlier value.
                    if (response != null)
                    {
                        statusCode = response.StatusCode.ToString();

                        // Check whether the error is expected and not so fatal
                        if (IgnoredStatusCodes != null)
                        {
                            // An ignored status counts as a success but leaves responseContent
                            // unread.
                            if (IgnoredStatusCodes.Contains(statusCode))
                                retryValidate++;
                        }
                        response.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception, e.g. UriFormatException from a malformed address,
                    // leaves CheckNode without sending an event.
                    throw ex;
                }
            }

            // Set severity dependent on retries
            if (retryValidate == 0)
            {
                severity = TraceEventType.Error;
                // description is the instance field, so the latest verdict also becomes the
                // fallback title for later events.
                this.description = "Web site cannot be accessed.";
            }
            else if (retryValidate == Retries)
            {
                severity = TraceEventType.Information;
                this.description = "Web site is available.";
                if (!string.IsNullOrEmpty(CheckTextPresent))
                {
                    // A missing body, as when only ignored statuses were seen, fails a
                    // CheckTextPresent rule.
                    if (responseContent == null || !responseContent.Contains(CheckTextPresent))
                    {
                        severity = TraceEventType.Error;
                        this.description = "Web site cannot be accessed.";
                    }
                }
                if (!string.IsNullOrEmpty(CheckTextMissing))
                {
                    // A missing body passes a CheckTextMissing rule.
                    if (responseContent != null && responseContent.Contains(CheckTextMissing))
                    {
                        severity = TraceEventType.Error;
                        this.description = "Web site cannot be accessed.";
                    }
                }
            }
            else if (retryValidate < Retries)
            {
                severity = TraceEventType.Warning;
                this.description = "Network congestion. Not all checks succeeded.";

            }
            // Send event
            SendEvent(node, statusCode, this.description, severity, timeTaken);
        }

        /// <summary>
        /// The verdict text is used as both message and title. time_taken uses the constant format,
        /// e.g. 00:00:01.2500000 with time_taken_seconds 1.25; they stay Undefined and 0 when no
        /// HTTP response was timed.
        /// </summary>
        private void SendEvent(Node node, String statusCode, String description, TraceEventType severity, TimeSpan? timeTaken)
        {
            try
            {
                double totalSeconds = 0;
                MonitorEventEntry entry = new MonitorEventEntry(this.id);
                entry.TimeStamp = DateTime.Now;
                entry.Message = description;
                entry.Title = TextHelper.Coalesce(description, this.description, this.id);
                entry.Severity = severity;
                entry.AppDomainName = "WebCheck";
                entry.EventType = MonitorEventType.Custom;
                // Format time taken
                String displayTimetaken = "Undefined";
                if (timeTaken != null)
                {
                    displayTimetaken = String.Format("{0:c}", timeTaken.Value);
                    totalSeconds = timeTaken.Value.TotalSeconds;
                }
                entry.TargetObject = EventHelper.GetEventData(new { status = entry.Title, 
                                                                    http_status_code = statusCode, 
                                                                    node = ItemIdOrName, 
                                                                    relative_url = RelativeUrl, 
                                                                    url = uri.ToString(), 
                                                                    port = Port, 
                                                                    scheme = Scheme, 
                                                                    time_taken = displayTimetaken, 
                                                                    time_taken_seconds = totalSeconds });
                entry.MachineName = node != null ? node.Name : Velderen.Communications.Directory.Directory.NodeName;

                // Strip off NL from process name returned by Trace.CorrelationManager.ActivityId
                entry.ProcessName = Path.GetFileName(entry.ProcessName);

                // Hand the entry off to the event manager
                Dashboard.Instance.OnEventArrived(entry, this);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Decodes the body with code page 1252 whatever charset the response declares, reading it
        /// to the end.
        /// </summary>
        private String GetResponseContent(HttpWebResponse response)
        {
            String content = String.Empty;
            // Retrieve content
            Encoding encoding = Encoding.GetEncoding(1252);
            StreamReader loResponseStream = new StreamReader(response.GetResponseStream(), encoding);
            content = loResponseStream.ReadToEnd();
            loResponseStream.Close();
            return content;
        }
        #endregion
    }
}
