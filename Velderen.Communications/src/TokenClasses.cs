using Newtonsoft.Json;

namespace Velderen.Communications
{
    /// <summary>
    /// Token response from the identity server, filled in by Newtonsoft.Json; property names match
    /// the JSON field names such as access_token, ignoring case.
    /// </summary>
    public class TokenInfo
    {
        public string Access_Token { get; set; }
        /// <summary>
        /// Expires_In is stored but never read; expiry is taken from the JWT's own exp claim.
        /// </summary>
        public int Expires_In { get; set; }
        public string Token_Type { get; set; }
        public string Scope { get; set; }

        public string Dump()
        {
            // An empty or null token is printed as it is, and any other value is masked as "***"
            // so the secret stays out of the logs.
            string accessToken = string.IsNullOrEmpty(Access_Token) ? Access_Token : "***";
            return $"Token dump\nAccessToken={accessToken}\nExpireIn={Expires_In}\nTokenType={Token_Type}\nScope={Scope}";
        }
    }



    /// <summary>
    /// DTO of Auth M2M request for ClientCredentials
    /// </summary>
    public class TokenRequestModel
    {
        /// <summary>
        /// Username, populated only if it's a request that require authenticate
        /// an user
        /// </summary>
        [JsonProperty("username")]
        public string Username { get; set; }


        /// <summary>
        /// Password, populated only if it's a request that require authenticate
        /// an user
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }


        /// <summary>
        /// Client secret, the clear password
        /// </summary>
        [JsonProperty("clientsecret")]
        public string ClientSecret { get; set; }


        /// <summary>
        /// Client name, the clientid of identity server4 request
        /// </summary>
        [JsonProperty("clientname")]
        public string ClientName { get; set; }


        /// <summary>
        /// App name where user want request an API
        /// </summary>
        [JsonProperty("apiname")]
        public string ApiName { get; set; }
    }

    /// <summary>
    /// DTP of Auth M2M response
    /// </summary>
    public class TokenResponseModel
    {
        /// <summary>
        /// User Data
        /// </summary>
        [JsonProperty("user")]
        public User UserData { get; set; }

        /// <summary>
        /// API name to request
        /// </summary>
        [JsonProperty("requestapi")]
        public string RequestApi { get; set; }

        /// <summary>
        /// Client Data
        /// </summary>
        [JsonProperty("client")]
        public Client ClientData { get; set; }

        /// <summary>
        /// JWT Token
        /// </summary>
        [JsonProperty("token")]
        public string token { get; set; }

    }

    /// <summary>
    /// DTO of Auth M2M request for UserCredentials
    /// </summary>
    public class User
    {
        /// <summary>
        /// Username of the user
        /// </summary>
        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Password of the user (can be void)
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// DTO of Auth M2M request for ClientCredentials
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Name of the client in Identity server config file
        /// </summary>
        [JsonProperty("clientname")]
        public string Name { get; set; }


        /// <summary>
        /// Secret of the client in Identity server config file
        /// </summary>
        [JsonProperty("secret")]
        public string Secret { get; set; }


    }



}
