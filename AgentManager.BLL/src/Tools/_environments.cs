/*
 * Holds fixed service addresses and client credentials for the directory REST API, the business
 * web API, and the token and identity servers, exposed as read-only static string properties.
 */
using System.Collections.Concurrent;

namespace AgentManager.BLL.Tools
{
    public static class _environments
    {
        /// <summary>
        /// Each getter returns a literal, so every value is fixed at build time, and because the
        /// private setter has an empty body, not even code inside the class can change a value.
        /// </summary>
        public static string ServerDirectoryRestUriPath
        {
            get { return "https://directory-test.example/Directory_Rest/api/v3"; }
            private set { }
        }
        public static string ServerOpenBussinesUriPath
        {
            get { return "https://webapi-test.example"; }
            private set { }
        }
        /// <summary>
        /// The ServerToken_ group holds an endpoint, a user name and password, and a client name,
        /// secret and API name; the ServerTokenWebApi_ group repeats the client name, secret and
        /// API name for a second API.
        /// </summary>
        public static string ServerToken_UriPath
        {
            get { return "https://auth-test.example/connect/token"; }
            private set { }
        }
        public static string ServerToken_Username
        {
            get { return "YOUR_USERNAME"; }
            private set { }
        }
        public static string ServerToken_Password
        {
            get { return "YOUR_PASSWORD"; }
            private set { }
        }
        public static string ServerToken_ClientSecret
        {
            get { return "YOUR_CLIENT_SECRET"; }
            private set { }
        }
        public static string ServerToken_ClientName
        {
            get { return "YOUR_CLIENT_ID"; }
            private set { }
        }
        public static string ServerToken_ApiName
        {
            get { return "IbisApi"; }
            private set { }
        }
        public static string AuthorityIdentityServerUrl
        {
            get { return "https://identity-test.example"; }
            private set { }
        }
        public static string ServerTokenWebApi_ClientSecret
        {
            get { return "YOUR_WEBAPI_CLIENT_SECRET"; }
            private set { }
        }
        public static string ServerTokenWebApi_ClientName
        {
            get { return "YOUR_WEBAPI_CLIENT_ID"; }
            private set { }
        }
        public static string ServerTokenWebApi_ApiName
        {
            get { return "datum.registration"; }
            private set { }
        }
        /// <summary>
        /// These last two properties return empty strings, so callers get no address from them.
        /// </summary>
        public static string WebApiProtocolServerUrl
        {
            get { return ""; }
            private set { }
        }
        public static string RegisterIdentityServerUrl
        {
            get { return ""; }
            private set { }
        }
    }
}
