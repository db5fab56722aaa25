/*
 * Sends push messages through Google's C2DM service. GetAuthToken logs in through the ClientLogin
 * endpoint and reads the Auth value from the reply, the AuthToken property caches that value, and
 * SendMessage posts a form-encoded message carrying a token in the Authorization header.
 * SendMessage does not read the cache itself; the token comes in as an argument. Both requests run
 * synchronously, and nothing here catches the WebException that GetResponse raises on a failed
 * HTTP status, so it reaches the caller.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using Velderen.Monitor.Common;
using System.Diagnostics;
using Velderen.Common.Logging;
using System.Collections.Specialized;

namespace Velderen.Monitor.Model.Actions
{
    internal class C2DMHelper
    {
        const string _clientloginUri = "https://www.google.com/accounts/ClientLogin";

        private static string C2DM_SERVICE_URL = "http://android.apis.google.com/c2dm/send";

        /// <summary>
        /// Cached ClientLogin token; null or empty means it has not been fetched yet.
        /// </summary>
        private static string _authToken = null;

        /// <summary>
        /// The token is fetched on first use, again while empty, and then cached. It is never
        /// refreshed, and the unguarded check can let two threads fetch it at once.
        /// </summary>
        public static string AuthToken
        {
            get
            {
                if (string.IsNullOrEmpty(_authToken))
                {
                    _authToken = GetAuthToken();
                }

                return _authToken;
            }
        }

        /// <summary>
        /// Passes -1 as delay_while_idle, which leaves that field out of the request, and discards
        /// the response text.
        /// </summary>
        public static void SendMessage(String registrationID, String collapse_key, String auth_token, NameValueCollection payload)
        {
            SendMessage(registrationID, collapse_key, auth_token, payload, -1);
        }

        /// <summary>
        /// Builds the body as registration_id, collapse_key, one data.&lt;key&gt; pair per payload
        /// key, and delay_while_idle only when positive, each followed by '&amp;'. For example,
        /// payload msg="hi there" gives
        /// "registration_id=R&amp;collapse_key=C&amp;data.msg=hi+there&amp;", always with a
        /// trailing '&amp;'.
        /// </summary>
        public static String SendMessage(String registrationID, String collapse_key, String auth_token, NameValueCollection payload,
                                                int delay_while_idle)
        {
            WebRequest webrequest = WebRequest.Create(C2DM_SERVICE_URL);
            webrequest.Method = "POST";
            StringBuilder sb = new StringBuilder();

            sb.Append("registration_id=");
            sb.Append(HttpUtility.UrlEncode(registrationID));
            sb.Append('&');

            sb.Append("collapse_key=");
            sb.Append(HttpUtility.UrlEncode(collapse_key));
            sb.Append('&');

            // Keys and values are URL-encoded separately. A key holding several values in the
            // NameValueCollection yields them comma-joined through the indexer.
            foreach (string key in payload.AllKeys)
            {
                sb.Append("data.");
                sb.Append(HttpUtility.UrlEncode(key));
                sb.Append("=");
                sb.Append(HttpUtility.UrlEncode(payload[key]));
                sb.Append("&");
            }


            if (delay_while_idle > 0)
            {
                sb.Append("delay_while_idle=");
                sb.Append(delay_while_idle.ToString());
                sb.Append("&");
            }

            webrequest.Headers.Add("Authorization", "GoogleLogin auth=" + auth_token);

            // ContentLength is taken from the encoded byte array and has to be set before
            // GetRequestStream is called.
            byte[] contents = Encoding.UTF8.GetBytes(sb.ToString());

            webrequest.ContentType = "application/x-www-form-urlencoded";
            webrequest.ContentLength = contents.Length;

            Stream stream = webrequest.GetRequestStream();
            stream.Write(contents, 0, contents.Length);
            stream.Close();

            // The reply body is logged and returned as text without being parsed, so any error the
            // service reports in the body reaches the caller only inside that string.
            WebResponse webresponse = webrequest.GetResponse();
            // The cast holds because the service URL uses http.
            Debug.WriteLine(((HttpWebResponse)webresponse).StatusDescription);
            stream = webresponse.GetResponseStream();
            StreamReader stmrd = new StreamReader(stream);
            String response = stmrd.ReadToEnd();
            Logger.WriteInfo("Response from C2DM service: {0}", response);

            stmrd.Close();
            stream.Close();
            webresponse.Close();
            return response;
        }

        /// <summary>
        /// Posts the fixed account form to the ClientLogin endpoint and returns the Auth value from
        /// the reply. Nothing here caches the result; only the AuthToken property stores it.
        /// </summary>
        public static string GetAuthToken()
        {
            WebRequest webrequest = WebRequest.Create(_clientloginUri);
            webrequest.Method = "POST";

            StringBuilder sb = new StringBuilder();

            sb.Append("accountType=HOSTED_OR_GOOGLE&");
            sb.Append("Email=push-account@mail.example&");
            sb.Append("Passwd=<password>&");
            sb.Append("service=ac2dm&");
            sb.Append("source=ExampleCo-PushApp-1.0");

            byte[] contents = Encoding.UTF8.GetBytes(sb.ToString());

            webrequest.ContentType = "application/x-www-form-urlencoded";
            webrequest.ContentLength = contents.Length;
            Stream stream = webrequest.GetRequestStream();
            stream.Write(contents, 0, contents.Length);
            stream.Close();

            WebResponse webresponse = webrequest.GetResponse();
            Debug.WriteLine(((HttpWebResponse)webresponse).StatusDescription);
            stream = webresponse.GetResponseStream();
            StreamReader stmrd = new StreamReader(stream);
            string response = stmrd.ReadToEnd();
            Debug.WriteLine(response);

            stmrd.Close();
            stream.Close();
            webresponse.Close();

            // Multiline mode lets ^ and $ match within the "Key=value" lines of the response and
            // pick out the Auth line. If there is no such line, the group is empty and an empty
            // token is returned.
            Regex rx = new Regex("^Auth=(.*)$", RegexOptions.Multiline);

            // For a reply with the lines SID=a, LSID=b and Auth=xyz, the match captures xyz.
            Match m = rx.Match(response);

            string auth = m.Groups[1].Value;

            Logger.WriteInfo("Retrieved AuthToken.");

            return auth;
        }
    }
}
