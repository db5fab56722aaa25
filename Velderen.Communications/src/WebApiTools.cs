/*
 * Builds WebClient instances for JSON calls, with or without a bearer token. It obtains tokens
 * from an identity server's token endpoint and checks JWT expiry. GetTokenInfo picks one of three
 * fixed sets of form values by TypeToken, posts them form-encoded and deserializes the JSON reply
 * into TokenInfo. Callers use IsTokenExpired to decide when to request a new one.
 */
using Velderen.Datum.Encryption;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Text;

namespace Velderen.Communications
{
    public class WebApiTools
    {
        /// <summary>
        /// Tipo del token da richiedere
        /// </summary>
        public enum TypeToken { Upload, Download, UploadFromNode }

        /// <summary>
        /// Form values for UploadFromNode: a password grant that is sent together with the node's
        /// own username and password.
        /// </summary>
        private static Dictionary<string, string> _SRV_TOK_UPLOAD_FROMNODE_PARAMETERS = new Dictionary<string, string>
        {
            { "client_id", "<client-id>" },
            { "client_secret", "<client-secret>" },
            { "scope", "datum.api" },
            { "grant_type", "password" }
        };

        /// <summary>
        /// Form values for Upload: a client-credentials grant with no user fields.
        /// </summary>
        private static Dictionary<string, string> _SRV_TOK_UPLOAD_PARAMETERS = new Dictionary<string, string>
        {
            { "client_id", "<m2m-client-id>" },
            { "client_secret", "<client-secret>" },
            { "scope", "datum.api" },
            { "grant_type", "client_credentials" }
        };

        /// <summary>
        /// Form values for Download: a password grant that also sends an audience value.
        /// </summary>
        private static Dictionary<string, string> _SRV_TOK_DOWNLOAD_PARAMETERS = new Dictionary<string, string>
        {
            { "client_id", "<client-id>" },
            { "client_secret", "<client-secret>" },
            { "scope", "datum.api" },
            { "audience", "datum.api.audience" },
            { "grant_type", "password" }
        };

        public static WebClient GetWebClient(string contentType = "application/json")
        {
            // These ServicePointManager settings are process-wide. Assigning Tls12 replaces any
            // other enabled protocol for all later connections, not just this client.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var client = new WebClient();
            // A null or empty content type leaves the header unset.
            if (!string.IsNullOrEmpty(contentType))
                client.Headers[HttpRequestHeader.ContentType] = contentType;
            return client;
        }

        public static WebClient GetWebClientWithToken(string token, string contentType = "application/json")
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var client = GetWebClient(contentType);
            client.Headers[HttpRequestHeader.ContentType] = contentType;

            // An empty token throws after the client is built, before any Authorization header is
            // set.
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("Token is null or empty!");
            }

            // A token "abc" yields the header value "Bearer abc".
            client.Headers[HttpRequestHeader.Authorization] = string.Format("Bearer {0}", token);

            return client;
        }       
                
        /// <param name="typeToken">Tipo del token da richiedere</param>
        /// <param name="authorityIdentityServerUrl">Url dell'authority</param>
        /// <param name="nodeName">Nome del client, valorizzare se TypeToken = UploadFromNode</param>
        /// <param name="nodePassword">Password del client, valorizzare se TypeToken = UploadFromNode</param>
        public static TokenInfo GetTokenInfo(TypeToken typeToken,
                                             string authorityIdentityServerUrl,
                                             string nodeName = "",
                                             string nodePassword = "")
        {
            var tokenInfoJson = string.Empty;
            
            var requestUrl = $"{authorityIdentityServerUrl}/connect/Token";
            // The whole URL is lowercased, including the authority part, so the path sent is
            // always "/connect/token".
            requestUrl = requestUrl.ToLower();
            var postData = new NameValueCollection();

            // A TypeToken outside the three cases leaves the form empty, and the request is still
            // posted.
            switch (typeToken)
            {
                case TypeToken.UploadFromNode:
                    postData.Add("username", nodeName);
                    // The node password arrives encrypted and is decrypted with AES_256 before it
                    // is posted.
                    postData.Add("password", AES_256.DecryptString(nodePassword));
                    postData.Add("client_id", _SRV_TOK_UPLOAD_FROMNODE_PARAMETERS["client_id"]);
                    postData.Add("client_secret", _SRV_TOK_UPLOAD_FROMNODE_PARAMETERS["client_secret"]);
                    postData.Add("scope", _SRV_TOK_UPLOAD_FROMNODE_PARAMETERS["scope"]);
                    postData.Add("grant_type", _SRV_TOK_UPLOAD_FROMNODE_PARAMETERS["grant_type"]);
                    break;

                case TypeToken.Upload:
                    postData.Add("client_id", _SRV_TOK_UPLOAD_PARAMETERS["client_id"]);
                    postData.Add("client_secret", _SRV_TOK_UPLOAD_PARAMETERS["client_secret"]);
                    postData.Add("scope", _SRV_TOK_UPLOAD_PARAMETERS["scope"]);
                    postData.Add("grant_type", _SRV_TOK_UPLOAD_PARAMETERS["grant_type"]);
                    break;
                case TypeToken.Download:
                    // Download ignores the nodeName and nodePassword parameters and reads both
                    // from the application settings.
                    postData.Add("username", Properties.Settings.Default.NodeName);
                    postData.Add("password", AES_256.DecryptString(Properties.Settings.Default.NodePassword));
                    postData.Add("client_id", _SRV_TOK_DOWNLOAD_PARAMETERS["client_id"]);
                    postData.Add("client_secret", _SRV_TOK_DOWNLOAD_PARAMETERS["client_secret"]);
                    postData.Add("scope", _SRV_TOK_DOWNLOAD_PARAMETERS["scope"]);
                    postData.Add("audience", _SRV_TOK_DOWNLOAD_PARAMETERS["audience"]);
                    postData.Add("grant_type", _SRV_TOK_DOWNLOAD_PARAMETERS["grant_type"]);
                    break;
            }      

            using (var client = GetWebClient("application/x-www-form-urlencoded"))
            {
                // UploadValues posts the collection form-encoded, and the reply bytes are decoded
                // as UTF-8.
                var resByte = client.UploadValues(requestUrl, "POST", postData);
                tokenInfoJson = Encoding.UTF8.GetString(resByte);
            }

            // Json.NET matches property names case-insensitively, so "access_token" fills
            // Access_Token.
            var retTokenInfo = JsonConvert.DeserializeObject<TokenInfo>(tokenInfoJson);
            
            return retTokenInfo;
        }
                
        /// <summary>
        /// Ritorna TRUE se il token è scaduto o nullo. Se la scadenza manca del tempo di buffer (2 minuiti)
        /// viene comunque considerato scaduto
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static bool IsTokenExpired(string token)
        {
            //https://stackoverflow.com/questions/38524445/jwt-token-decode-c-sharp

            var retIsExpired = true;
            
            // A null or empty token counts as expired.
            if (!string.IsNullOrEmpty(token))
            {
                var tokenHandler = new JwtSecurityTokenHandler();

                var jwtToken = (JwtSecurityToken)tokenHandler.ReadToken(token);
                if (jwtToken != null)
                {
                    var validTo = jwtToken.ValidTo;
                    // Expiry includes a two-minute margin. At 10:00 UTC the limit is 10:02, so a
                    // token valid until 10:01 is expired and one valid until 10:05 is not.
                    var minValidTo = DateTime.Now.ToUniversalTime().AddMinutes(2);
                   
                    if (validTo < minValidTo)
                        Velderen.Common.Logging.Logger.WriteInfo($"Token is Expired: validTo={validTo} now={minValidTo} (utc)");

                    retIsExpired = validTo < minValidTo ? true : false;

                }
            }
            else
            {
                Velderen.Common.Logging.Logger.WriteInfo($"IsTokenExpired: token is null/empty");
            }
            return retIsExpired;

        }
    }
}
