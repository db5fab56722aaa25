/*
 * Shapes for a token exchange, serialized with Json.NET. The JsonProperty attributes fix lowercase
 * wire names, so renaming a C# property leaves the JSON unchanged, but editing an attribute string
 * changes it. The request holds user credentials plus client and API identifiers; the response
 * nests a User and a Client beside the requested API and the token string.
 */
using AgentsDashboard.EventAggregator;
using AgentsDashboard.Tools;
using Newtonsoft.Json;
using Serilog;

namespace AgentsDashboard.Models
{
    public class TokenRequestModel
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("clientsecret")]
        public string ClientSecret { get; set; }

        [JsonProperty("clientname")]
        public string ClientName { get; set; }

        [JsonProperty("apiname")]
        public string ApiName { get; set; }
    }

    public class TokenResponseModel
    {
        [JsonProperty("user")]
        public User UserData { get; set; }

        [JsonProperty("requestapi")]
        public string RequestApi { get; set; }

        [JsonProperty("client")]
        public Client ClientData { get; set; }

        [JsonProperty("token")]
        public string token { get; set; }
    }

    public class User
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }

    public class Client
    {
        [JsonProperty("clientname")]
        public string Name { get; set; }

        [JsonProperty("secret")]
        public string Secret { get; set; }
    }

    /// <summary>
    /// Carries no JsonProperty attributes, so Json.NET maps its properties by their C# names,
    /// access_token included.
    /// </summary>
    public class UserModel
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string access_token { get; set; }
    }
}
