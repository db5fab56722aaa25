/*
 * Holds the fixed endpoints and credentials for a directory REST service, a web API and a token
 * service. Each value comes from its initializer, and the private setters keep other classes from
 * changing it.
 */
using AgentsDashboard.EventAggregator;
using System.Windows;
using System.Windows.Controls;

namespace AgentsDashboard.Tools
{
    internal static class _environments
    {
        public static string ServerDirectoryRestUriPath { get; private set; } = @"https://directory.example/Directory_Rest";
        public static string ServerOpenBussinesUriPath { get; private set; } = @"https://webapi.example";
        public static string ServerToken_UriPath { get; private set; } = @"https://auth.example/api/Token";
        /// <summary>
        /// These five ServerToken values line up one to one with TokenRequestModel's username,
        /// password, client secret, client name and API name.
        /// </summary>
        public static string ServerToken_Username { get; private set; } = @"<username>";
        public static string ServerToken_Password { get; private set; } = @"<password>";
        public static string ServerToken_ClientSecret { get; private set; } = @"<client-secret>";
        public static string ServerToken_ClientName { get; private set; } = @"<client-name>";
        public static string ServerToken_ApiName { get; private set; } = @"<api-name>";
    }
}
